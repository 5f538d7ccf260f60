namespace MPS08B_Application
{
    /// <summary>
    /// Module numbers sent with the firmware update (they are also the indexes of
    /// MPSDataClass.module) and the ROM address the built-in image is loaded to.
    /// </summary>
    public static class FirmWareInformation
    {
        public const byte MASTER_MODULE_ID = 0;
        public const byte SLAVE_MODULE_ID_1 = 1;
        public const byte SLAVE_MODULE_ID_2 = 2;
        public const byte SLAVE_MODULE_ID_3 = 3;

        public const uint CPU_ROM_Address = 0x08000000;
    }
}

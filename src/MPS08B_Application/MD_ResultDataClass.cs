using System;
using System.Linq;
using System.Collections.Generic;

namespace MPS08B_Application
{
    /// <summary>
    /// マハラノビス距離演算用
    /// </summary>
    public class MT_BaseData
    {
        /// <summary>
        /// 使用チャネルリストです
        /// </summary>
        public List<MT_Channel> ChannelList { get; set; }
        /// <summary>
        /// 各グループ波形データです
        /// </summary>
        public MT_Method_Class[] EachGroupData { get; set; }
        /// <summary>
        /// グループ数です
        /// </summary>
        public int GroupCount { get; set; }
        /// <summary>
        /// 全グループまとめたデータです
        /// </summary>
        public MT_Method_Class TotalGroupData { get; set; }
        /// <summary>
        /// 単位空間内のサンプルグループです
        /// </summary>
        public List<MD_ResultData> Sample_Data { get; set; } = new List<MD_ResultData>();
        /// <summary>
        /// マハラノビス距離演算を有効化したか否か
        /// </summary>
        public bool DataEnable { get; set; }
        /// <summary>
        /// CT取込時のシーケンス
        /// </summary>
        public byte[] GroupNumberList { get; set; }
    }
    /// <summary>
    /// チャネルデータ
    /// </summary>
    public class MT_Channel
    {
        /// <summary>
        /// ビット入力グループ数  
        /// </summary>
        public byte group_number { get; set; }
        /// <summary>
        /// 選択チャネル  
        /// </summary>
        public byte sel_ch { get; set; }
        /// <summary>
        /// 測定時間設定
        /// 2～32768  
        /// </summary>
        public UInt32[] measure_time { get; set; }
        /// <summary>
        /// 測定時間2（大）
        /// </summary>
        public UInt32[] measure_time_Upper { get; set; }
        /// <summary>
        /// グループ内チャネル位置  
        /// </summary>
        public ushort group_ch_position { get; set; }

    }

    /// <summary>
    /// 演算結果保存用データです。
    /// </summary>
    public class MD_ResultData
    {
        /// <summary>
        /// Every channel slot starts as NaN so that a channel that was never computed can be told
        /// apart from a real MD value of zero.
        /// </summary>
        public MD_ResultData()
        {
            // The length follows the 32-channel limit of a group; the initializer on the MD_Value
            // property is overwritten here.
            MD_Value = new double[32].Select(v => Double.NaN).ToArray();
        }
        /// <summary>
        /// データの取得状態を示します
        /// </summary>
        public GroupItems[] getData { get; set; } = new GroupItems[0];
        /// <summary>
        /// 演算対象となったデータベースのファイル名
        /// </summary>
        public string fileName { get; set; }

        /// <summary>
        /// 演算対象になったチャネルのMD値
        /// </summary>
        public double[] MD_Value { get; set; } = new double[0];
        /// <summary>
        /// 演算対象データ内各値の診断
        /// </summary>
        public double[][] ItemDiagnosis { get; set; } = new double[32][];
        /// <summary>
        /// 演算対象のMD値の和
        /// </summary>
        public double TotalMD_Value { get; set; } = Double.NaN;
        /// <summary>
        /// 演算対象変数の合計値
        /// </summary>
        public double[] TotalDiagnosis { get; set; }

    }

    /// <summary>
    /// 1グループの演算項目です
    /// </summary>
    public class GroupItems
    {
        /// <summary>
        /// 演算項目（チャネルと時間の組）です
        /// </summary>
        public List<Item> items { get; set; } = new List<Item>();

        public class Item
        {
            /// <summary>
            /// チャネル（0始まり）
            /// </summary>
            public int Channel { get; set; }
            /// <summary>
            /// 時間[ms]
            /// </summary>
            public UInt32 Time { get; set; }
            /// <summary>
            /// 取得値（data[0]を表示）
            /// </summary>
            public double[] data { get; set; }
        }
    }
}

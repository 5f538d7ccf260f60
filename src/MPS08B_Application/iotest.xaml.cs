/*
 * A WPF window that builds, for each of four modules, a panel of ten input indicators, ten output
 * toggle buttons and eight DAC value entries, plus six push-switch indicators shown only in debug
 * mode. It then polls every 10 ms. Each tick packs the checked output buttons into one word per
 * module and converts the DAC entries to 16-bit codes. It passes both to the main window's
 * io_check and paints the input and switch bits that come back. The nested table class owns one
 * module's controls, and its three setup methods fill the arrays that the timer tick later reads,
 * so they run before the timer starts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace MPS08B_Application
{
    /// <summary>
    /// iotest.xaml の相互作用ロジック
    /// </summary>
    public partial class IOTest : Window
    {
        /// <summary>
        /// ユニットごとのIOステータスを保持、
        /// 表示を更新するクラス
        /// </summary>
        private class IO_table
        {
            /// <summary>
            /// Element i shows bit i of the module's input word, and Switch_Rec, OUT_btn and
            /// DAC_Num follow the same index-to-bit or index-to-channel rule.
            /// </summary>
            public Rectangle[] IN_Rec = new Rectangle[10];
            public Rectangle[] Switch_Rec = new Rectangle[6];
            public ToggleButton[] OUT_btn = new ToggleButton[10];
            public DecimalUpDown[] DAC_Num = new DecimalUpDown[8];
            /// <summary>
            /// Column i gets an input rectangle in row 0 with its label added after it in the same
            /// cell, so the text draws on top, and an output toggle button in row 1.
            /// </summary>
            public void GridSet(Grid grid)
            {
                for (int i = 0; i < 10; i++)
                {
                    Rectangle rec = new Rectangle();
                    rec.Margin = new Thickness(3);
                    rec.Fill = Brushes.Gray;
                    rec.SetValue(Grid.ColumnProperty, i);
                    rec.SetValue(Grid.RowProperty, 0);
                    grid.Children.Add(rec);
                    IN_Rec[i] = rec;

                    Viewbox viewbox = new Viewbox
                    {
                        Margin = new Thickness(10), 
                        Child=new TextBlock() { 
                            Text="IN "+ (i+1).ToString() 
                        } 
                    };
                    viewbox.SetValue(Grid.ColumnProperty, i);
                    viewbox.SetValue(Grid.RowProperty, 0);
                    grid.Children.Add(viewbox);

                    Viewbox txt=new Viewbox { 
                        Margin = new Thickness(5), 
                        Child = new TextBlock() { 
                            Text="OUT "+ (i + 1).ToString() 
                        } 
                    };
                    ToggleButton btn = new ToggleButton {  
                        Content=txt,
                        Margin = new Thickness(3), 
                    };
                    btn.SetValue(Grid.ColumnProperty, i);
                    btn.SetValue(Grid.RowProperty, 1);
                    grid.Children.Add(btn);
                    OUT_btn[i] = btn;
                }
            }
            public void DAC_Set(Grid grid)
            {
                for(int i = 0; i < 8; i++)
                {
                    // Channels fill a four-row grid in two label/entry column pairs; for example
                    // i=5 gives r=1, c=1, so the label goes in column 2 and the entry in column 3,
                    // and channels 1-4 sit left of channels 5-8.
                    int r = i & 0x03;
                    int c = i >> 2;
                    Viewbox label = new Viewbox()
                    {
                        Margin = new Thickness(1),
                        Child = new TextBlock()
                        {
                            Text = "  DAC CH" + (i + 1) + " :",
                            HorizontalAlignment = HorizontalAlignment.Right
                        }
                    };
                    label.SetValue(Grid.ColumnProperty, c * 2);
                    label.SetValue(Grid.RowProperty, r);
                    grid.Children.Add(label);

                    Viewbox entry = new Viewbox()
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(1)
                    };
                    // The 10.75 upper limit matches the 1075 divisor in getDAC, so the largest
                    // entry maps to the full 16-bit code.
                    DAC_Num[i] = new DecimalUpDown
                    {
                        Minimum = 0,
                        Maximum = 10.75m,
                        Value = 0,
                        Increment = 0.1m,
                        MinWidth = 60
                    };
                    entry.Child = DAC_Num[i];
                    entry.SetValue(Grid.ColumnProperty, c * 2 + 1);
                    entry.SetValue(Grid.RowProperty, r);
                    grid.Children.Add(entry);
                }
            }
            public void Switch_Set(Grid grid)
            {
                for(int i = 0; i < 6; i++)
                {
                    // Indices 0-2 go across row 1 and 3-5 across row 2, with columns 0 and 2
                    // swapped on row 2: i=3 "→" lands in column 2 and i=5 "←" in column 0, while
                    // i=4 "↓" stays in column 1.
                    int c = i % 3;
                    int r = (i / 3) + 1;
                    if (i >= 3)
                    {
                        if(c == 0)
                        {
                            c = 2;
                        }else if(c == 2)
                        {
                            c = 0;
                        }
                    }
                    Rectangle rec = new Rectangle();
                    rec.Margin = new Thickness(3);
                    rec.Fill = Brushes.Gray;
                    rec.SetValue(Grid.ColumnProperty, c);
                    rec.SetValue(Grid.RowProperty, r);
                    grid.Children.Add(rec);
                    Switch_Rec[i] = rec;

                    // The label order matches the bit order used by setPushSwitch, so label i
                    // belongs to bit i of the switch byte.
                    string[] txts = {"MENU", "↑", "SET", "→", "↓", "←"};
                    Viewbox viewbox = new Viewbox{ 
                        Margin = new Thickness(10), 
                        Child = new TextBlock() { Text = txts[i] } 
                    };
                    viewbox.SetValue(Grid.ColumnProperty, c);
                    viewbox.SetValue(Grid.RowProperty, r);
                    grid.Children.Add(viewbox);
                }
            }

            public void setInPort(ushort inport)
            {
                for (int i = 0; i < 10; i++)
                {
                    // Shift binds tighter than &, so this tests bit i; only the low ten bits are
                    // shown and higher bits are ignored.
                    if ((inport & 0x1 << i) != 0)
                    {
                        IN_Rec[i].Fill = Brushes.YellowGreen;
                    }
                    else
                    {
                        IN_Rec[i].Fill = Brushes.LightSlateGray;
                    }
                }
            }

            public void setPushSwitch(byte switchState)
            {
                for (int i = 0; i < 6; i++)
                {
                    // Only the low six bits of the switch byte are displayed, one per switch
                    // rectangle.
                    if ((switchState & 0x1 << i) != 0)
                    {
                        Switch_Rec[i].Fill = Brushes.LightPink;
                    }
                    else
                    {
                        Switch_Rec[i].Fill = Brushes.LightSlateGray;
                    }
                }
            }

            /// <summary>
            /// Bit i is set when button i is checked, and a null IsChecked counts as off; for
            /// example, with OUT 1 and OUT 3 checked (i=0 and i=2) the result is 0x0005.
            /// </summary>
            public ushort getOutPort()
            {
                int value = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (OUT_btn[i].IsChecked == true)
                    {
                        value |= 0x1 << i;
                    }
                }
                return (ushort)value;
            }
            /// <summary>
            /// The entry is scaled to hundredths and mapped linearly onto 0-65535 with truncation:
            /// 5.0 gives 500/1075*65535 ≈ 30481.4, cast to 30481, and 10.75 gives 65535. An empty
            /// entry returns false with value 0.
            /// </summary>
            public bool getDAC(int ci,out ushort value){
                int unitScale = 100;
                value = 0;
                if (DAC_Num[ci].Value != null)
                {
                    decimal? dV = DAC_Num[ci].Value * unitScale;
                    value = (ushort)((double)(dV.Value) / 1075 * 65535);
                    return true;
                }
                return false;
            }
            
        }
        MainWindow mainWindow;
        /// <summary>
        /// Array index i is the module number and also the bit tested in the flag returned by
        /// io_check.
        /// </summary>
        private IO_table[] moduleIO = { new IO_table(), new IO_table(), new IO_table(), new IO_table() };
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Four modules times eight channels, stored at i*8+j; the array lives across ticks, so a
        /// channel whose entry is blank keeps its last sent code.
        /// </summary>
        ushort[] DAC_SetValue = new ushort[32];
        public IOTest(MainWindow main)
        {
            InitializeComponent();
            mainWindow = main;
            moduleIO[0].GridSet(GridM1);
            moduleIO[1].GridSet(GridM2);
            moduleIO[2].GridSet(GridM3);
            moduleIO[3].GridSet(GridM4);

            moduleIO[0].DAC_Set(DAC_GM1);
            moduleIO[1].DAC_Set(DAC_GM2);
            moduleIO[2].DAC_Set(DAC_GM3);
            moduleIO[3].DAC_Set(DAC_GM4);

            moduleIO[0].Switch_Set(SW_GM1);
            moduleIO[1].Switch_Set(SW_GM2);
            moduleIO[2].Switch_Set(SW_GM3);
            moduleIO[3].Switch_Set(SW_GM4);
            DAC_GM1.Visibility = Visibility.Visible;
            DAC_GM2.Visibility = Visibility.Visible;
            DAC_GM3.Visibility = Visibility.Visible;
            DAC_GM4.Visibility = Visibility.Visible;
            // Outside debug mode the switch panels and their column widths are left as the XAML
            // defines them.
            if (main.debugModeFlag)
            {
                SW_GM1.Visibility = Visibility.Visible;
                SW_GM2.Visibility = Visibility.Visible;
                SW_GM3.Visibility = Visibility.Visible;
                SW_GM4.Visibility = Visibility.Visible;
                sw1_width.Width = new GridLength(0.3, GridUnitType.Star);
                sw2_width.Width = new GridLength(0.3, GridUnitType.Star);
                sw3_width.Width = new GridLength(0.3, GridUnitType.Star);
                sw4_width.Width = new GridLength(0.3, GridUnitType.Star);
            }

            // A DispatcherTimer ticks on the UI thread, so the tick handler can read and repaint
            // controls directly.
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10); // 10 mSec
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Start();

        }
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            ushort[] outVal= new ushort[4] {
                moduleIO[0].getOutPort(),
                moduleIO[1].getOutPort(),
                moduleIO[2].getOutPort(),
                moduleIO[3].getOutPort()
            };
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    ushort value;
                    // The slot is overwritten only when the entry holds a number; otherwise the
                    // previous code stays in place.
                    if (moduleIO[i].getDAC(j, out value))
                    {
                        DAC_SetValue[i * 8 + j] = value;
                    }                        
                }
            }
            // Output words and DAC codes are passed by reference, and the returned int is read as
            // one bit per module telling whether inVal[i] and sw[i] are to be shown.
            int flag = mainWindow.io_check(out ushort[] inVal, ref outVal, ref DAC_SetValue, out byte[] sw);
            for (int i = 0; i < 4; i++)
            {
                if ((flag & (0x01 << i)) != 0)
                {
                    moduleIO[i].setInPort(inVal[i]);
                    moduleIO[i].setPushSwitch(sw[i]);
                }
                else
                {
                    // A module whose flag bit is clear has all its input and switch indicators
                    // painted as off rather than keeping stale colours.
                    moduleIO[i].setInPort(0);
                    moduleIO[i].setPushSwitch(0);
                }
            }
        }


        private void Window_Closed(object sender, EventArgs e)
        {
            // Stopping the timer ends the polling, so io_check is not called again after the
            // window has closed.
            dispatcherTimer.Stop();
        }
    }
}

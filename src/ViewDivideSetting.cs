/*
 * Cycles two WPF grids through three layouts using three rows and columns of their parent: g0
 * alone over all cells with g1 hidden, then the two side by side in columns 0 and 2, then stacked
 * in rows 0 and 2. Each call to wave_grid_change applies the layout at g_state, swaps a button
 * image and advances g_state. The constructor only stores the controls, so the first call applies
 * the single view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;


class ViewDivideSetting
{
    /// <summary>
    /// One row of the layout table: cell position and span for each grid, g1's visibility and the
    /// image URI for the button.
    /// </summary>
    private class view_change_class
    {
        public int g0_x;
        public int g0_y;
        public int g0_width;
        public int g0_height;
        public int g1_x;
        public int g1_y;
        public int g1_width;
        public int g1_height;
        public Visibility g1_visible;
        public string next_btn_img;
    }

    private Grid g0;
    private Grid g1;
    private Image wave_div_image;
    /// <summary>
    /// Index of the layout the next call applies, 0 to 2; it is public, and a value outside that
    /// range makes the next table lookup throw.
    /// </summary>
    public int g_state;
    public ViewDivideSetting(Grid g_0, Grid g_1, Image image)
    {
        g0 = g_0;
        g1 = g_1;
        wave_div_image = image;
        g_state = 0;
    }

    public void wave_grid_change()
    {
        // The table is rebuilt on every call, and its entry order defines the cycle.
        view_change_class[] data = new view_change_class[3]
        {
        new view_change_class()
        {
                                        g0_x      = 0,
                                        g0_y      = 0,
                                        g0_width  = 3,
                                        g0_height = 3,
                                        g1_x      = 0,
                                        g1_y      = 0,
                                        g1_width  = 3,
                                        g1_height = 3,
                                        g1_visible  = Visibility.Hidden,
                                        next_btn_img = @"pack://application:,,,/Resources/DispVertical.png"
        },
        new view_change_class()
        {
                                        g0_x      = 0,
                                        g0_y      = 0,
                                        g0_width  = 1,
                                        g0_height = 3,
                                        g1_x      = 2,
                                        g1_y      = 0,
                                        g1_width  = 1,
                                        g1_height = 3,
                                        g1_visible  = Visibility.Visible,
                                        next_btn_img = @"pack://application:,,,/Resources/DispHorizontal.png"
        },
        new view_change_class()
        {
                                        g0_x      = 0,
                                        g0_y      = 0,
                                        g0_width  = 3,
                                        g0_height = 1,
                                        g1_x      = 0,
                                        g1_y      = 2,
                                        g1_width  = 3,
                                        g1_height = 1,
                                        g1_visible  = Visibility.Visible,
                                        next_btn_img = @"pack://application:,,,/Resources/DispSingle.png"
        },
        };

        // Attached Grid properties place each grid; in the split layouts column 1 or row 1 is left
        // between the two grids.
        g0.SetValue(Grid.ColumnProperty, data[g_state].g0_x);
        g0.SetValue(Grid.RowProperty, data[g_state].g0_y);
        g0.SetValue(Grid.ColumnSpanProperty, data[g_state].g0_width);
        g0.SetValue(Grid.RowSpanProperty, data[g_state].g0_height);
        g1.SetValue(Grid.ColumnProperty, data[g_state].g1_x);
        g1.SetValue(Grid.RowProperty, data[g_state].g1_y);
        g1.SetValue(Grid.ColumnSpanProperty, data[g_state].g1_width);
        g1.SetValue(Grid.RowSpanProperty, data[g_state].g1_height);

        // In the single view g1 occupies the same cells as g0 but is Hidden.
        g1.Visibility = data[g_state].g1_visible;

        // The pack URI loads the image from the application's resources, taken from the entry just
        // applied.
        wave_div_image.Source = new BitmapImage(new Uri(data[g_state].next_btn_img));

        // Pre-increment then wrap, so after state 2 the next call returns to state 0.
        if ((++g_state) >= 3)
        {
            g_state = 0;
        }
    }
}

/*
 * Switches the application's color theme by loading a XAML style dictionary from the Resources
 * folder into the given ResourceDictionary. It swaps the dictionary in place among the merged
 * dictionaries, so only one style is active at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace WellboreView3D
{
    public class MyStyles
    {
        public enum Styles { DarkStyle, GrayStyle, BlueStyle, WhiteStyle };

        private ResourceDictionary Resources;

        public MyStyles(ResourceDictionary Resources)
        {
            this.Resources = Resources;
        }

        public ResourceDictionary SetResource(int colorTheme)
        {
            // 0 maps to dark, 1 to gray and 2 to blue. Every other value, including negative
            // numbers, falls through to white.
            if (colorTheme == 0) return SetResource(MyStyles.Styles.DarkStyle);
            else if (colorTheme == 1) return SetResource(MyStyles.Styles.GrayStyle);
            else if (colorTheme == 2) return SetResource(MyStyles.Styles.BlueStyle);
            else return SetResource(MyStyles.Styles.WhiteStyle);
        }

        public ResourceDictionary SetResource (MyStyles.Styles style)
        {
            string path = "";

            if (style == MyStyles.Styles.DarkStyle)
                path = "DarkStyle.xaml";
            else if (style == MyStyles.Styles.GrayStyle)
                path = "GrayStyle.xaml";
            else if (style == MyStyles.Styles.BlueStyle)
                path = "BlueStyle.xaml";
            else if (style == MyStyles.Styles.WhiteStyle)
                path = "WhiteStyle.xaml";

            // A relative path such as Resources\GrayStyle.xaml, resolved as a relative URI when
            // Source is set.
            string f = Path.Combine("Resources", path);

            ResourceDictionary dict = new ResourceDictionary();

            dict.Source = new Uri(f, UriKind.Relative);

            int index = -1;
            // Finds the first merged dictionary whose ResourceDictionaryName entry starts with
            // "style". A later call can only replace the dictionary loaded here if its XAML
            // defines that key the same way.
            for (int x = 0; x < Resources.MergedDictionaries.Count; x++)
            {
                ResourceDictionary dic = Resources.MergedDictionaries[x];
                if (dic.Contains("ResourceDictionaryName"))
                {
                    if (dic["ResourceDictionaryName"].ToString().StartsWith("style"))
                    {
                        index = x;
                        break;
                    }
                }
            }

            // With no existing style dictionary, the new one is appended; otherwise it replaces
            // the old one at the same index, so the order of merged dictionaries is kept.
            if (index == -1) Resources.MergedDictionaries.Add(dict);
            else Resources.MergedDictionaries[index] = dict;
            return Resources;
        }
    }
}

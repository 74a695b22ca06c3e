/*
 * Loads the skin's resource dictionaries once and merges them into elements that name them through
 * the MergedDictionaries attached property, e.g. MergedDictionaries="Styles;Icons". The four key
 * constants map to XAML files chosen by ApplicationSkin. The map is built on first use, by either
 * the property callback or GetDictionary, and then reused, so every element shares the same
 * dictionary instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Resources
{
    /// <summary>
    /// Manages the individually merged dictionaries that can be defined for the skin of an application.
    /// Each dictionary must have a key defined for which eithe a skin definition or resource dictionary will be returned.
    /// </summary>
    public static class SkinManager
    {
        /// <summary>
        /// These keys are used both in the attached property string and with GetDictionary.
        /// </summary>
        public const string IconSetKey = "Icons";
        public const string ColorSetKey = "Colors";
        public const string ConvertersKey = "Converters";
        public const string StyleKey = "Styles";

        /// <summary>
        /// Null until first use; after that it is keyed by the key constants.
        /// </summary>
        private static Dictionary<string, ResourceDictionary> SkinDefinitions;

        public enum Skin
        {
            TALRIDOR,
            CLQ
        }

        /// <summary>
        /// This is always TALRIDOR. The CLQ branch of loadSkin registers nothing, so every key would be
        /// rejected for it.
        /// </summary>
        public static Skin ApplicationSkin
        {
            get
            {
                return Skin.TALRIDOR;
            }
        }


        /// <summary>
        /// Defaults to null; the callback runs each time the string's value changes.
        /// </summary>
        public static readonly DependencyProperty MergedDictionariesProperty =
            DependencyProperty.RegisterAttached("MergedDictionaries", typeof(string), typeof(SkinManager),
                new FrameworkPropertyMetadata(null, OnMergedDictionariesChanged));

        public static string GetMergedDictionaries(DependencyObject d)
        {
            return (string)d.GetValue(MergedDictionariesProperty);
        }

        public static void SetMergedDictionaries(DependencyObject d, string value)
        {
            d.SetValue(MergedDictionariesProperty, value);
        }

        private static void OnMergedDictionariesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (SkinDefinitions == null)
            {
                SkinDefinitions = loadSkin(ApplicationSkin);
            }

            // A null or empty value merges nothing.
            if (!String.IsNullOrEmpty(e.NewValue as string))
            {
                var keys = e.NewValue as string;
                // Keys are matched exactly with no trimming, so "Styles; Icons" fails on " Icons";
                // an unknown key throws after the keys before it have already been merged.
                foreach (var key in keys.Split(';'))
                {
                    if (!SkinDefinitions.ContainsKey(key))
                    {
                        throw new Exception(String.Format("Resource dictionary was not found that matches the key: {0}", key));
                    }

                    var resource = SkinDefinitions[key];

                    // Only framework elements and framework content elements have Resources; any
                    // other object is left unchanged.
                    if (d is FrameworkElement)
                    {
                        (d as FrameworkElement).Resources.MergedDictionaries.Add(resource);
                    }
                    else if (d is FrameworkContentElement)
                    {
                        (d as FrameworkContentElement).Resources.MergedDictionaries.Add(resource);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh key-to-dictionary map for the given skin, loading each XAML file through
        /// LoadResourceFile.
        /// </summary>
        private static Dictionary<string, ResourceDictionary> loadSkin(Skin skin)
        {
            var definitions = new Dictionary<string, ResourceDictionary>();

            switch (skin)
            {
                case Skin.TALRIDOR:
                    definitions.Add(StyleKey, LoadResourceFile("Presentation;component/Resources/Styles/Talridor/Styles.xaml"));
                    definitions.Add(IconSetKey, LoadResourceFile("Presentation;component/Resources/Icons/Talridor/Icons.xaml"));
                    definitions.Add(ConvertersKey, LoadResourceFile("Presentation;component/Resources/Styles/StaticConverters.xaml"));
                    definitions.Add(ColorSetKey, LoadResourceFile("Presentation;component/Resources/Styles/Talridor/ColorPalette.xaml"));
                    break;
                case Skin.CLQ:
                    break;
            }

            return definitions;
        }
        private static ResourceDictionary LoadResourceFile(string packUri)
        {
            // Paths are relative and name component resources of the Presentation assembly.
            var uri = new Uri(packUri, UriKind.Relative);
            // The as cast yields null when the loaded component is not a ResourceDictionary.
            return Application.LoadComponent(uri) as ResourceDictionary;
        }

        /// <summary>
        /// Gives code outside XAML the same shared dictionary instance; an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        public static ResourceDictionary GetDictionary(string dictonaryKey)
        {
            if (SkinDefinitions == null)
            {
                SkinDefinitions = loadSkin(ApplicationSkin);
            }

            return SkinDefinitions[dictonaryKey];
        }
    }
}

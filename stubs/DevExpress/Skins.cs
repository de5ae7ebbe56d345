// Stands in for DevExpress (DevExpress.Skins, DevExpress.LookAndFeel, DevExpress.Utils.Svg: skins,
// look and feel, SVG palettes). There is no theming engine: names, colours and values are kept as
// given and handed back. Only what the client calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.Svg;

namespace DevExpress.Utils.Svg
{
    public class SvgColor
    {
        public SvgColor(string name, Color value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public Color Value { get; set; }

        /// <summary>The skin colour this palette colour follows.</summary>
        public string SkinColorId { get; set; }
    }

    public class SvgPalette
    {
        public List<SvgColor> Colors { get; } = new List<SvgColor>();
    }

    public class SvgPaletteKey
    {
        public SvgPaletteKey(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; }
        public string Name { get; }
    }
}

namespace DevExpress.Skins
{
    public enum SkinProductId { Common, Docking }

    public static class DockingSkins
    {
        public const string SkinDockWindow = "DockWindow";
        public const string SkinFloatingWindow = "FloatingWindow";
    }

    public static class CommonSkins
    {
        public static Skin GetSkin(UserLookAndFeel lookAndFeel) => SkinManager.Default.GetSkin(SkinProductId.Common, lookAndFeel);
    }

    public class SkinImage
    {
        public Dictionary<SvgPaletteKey, SvgPalette> SvgPalettes { get; } = new Dictionary<SvgPaletteKey, SvgPalette>();
    }

    public class SkinElement
    {
        internal SkinElement(string name) => Name = name;

        public string Name { get; }
        public SkinImage Image { get; } = new SkinImage();
    }

    public class SkinSvgPalette
    {
        public SvgPalette CustomPalette { get; set; }
    }

    public class SkinSvgPaletteCollection
    {
        private readonly Dictionary<string, SkinSvgPalette> m_palettes = new Dictionary<string, SkinSvgPalette>();

        public SkinSvgPalette this[string name]
        {
            get
            {
                if (!m_palettes.TryGetValue(name, out SkinSvgPalette palette))
                    m_palettes[name] = palette = new SkinSvgPalette();
                return palette;
            }
        }
    }

    /// <summary>One product's part of a named skin: its elements and palettes, made on first use.</summary>
    public class Skin
    {
        public const string DefaultSkinPaletteName = "DefaultSkinPalette";

        private readonly Dictionary<string, SkinElement> m_elements = new Dictionary<string, SkinElement>();

        internal Skin(string name) => Name = name;

        public string Name { get; }
        public SkinSvgPaletteCollection SvgPalettes { get; } = new SkinSvgPaletteCollection();
        public Dictionary<SvgPaletteKey, SvgPalette> CustomSvgPalettes { get; } = new Dictionary<SvgPaletteKey, SvgPalette>();

        public SkinElement this[string elementName]
        {
            get
            {
                if (!m_elements.TryGetValue(elementName, out SkinElement element))
                    m_elements[elementName] = element = new SkinElement(elementName);
                return element;
            }
        }
    }

    public class SkinManager
    {
        private readonly Dictionary<string, Skin> m_skins = new Dictionary<string, Skin>();

        public static SkinManager Default { get; } = new SkinManager();

        /// <summary>Forms paint their own title bars under Mono; nothing to switch on.</summary>
        public static void EnableFormSkins() { }

        /// <summary>A skin is looked up by its name when used (GetSkin), so registering a skin assembly keeps nothing.</summary>
        public void RegisterAssembly(Assembly assembly) { }

        public Skin GetSkin(SkinProductId productId, UserLookAndFeel lookAndFeel)
        {
            string key = productId + "/" + lookAndFeel.SkinName;
            if (!m_skins.TryGetValue(key, out Skin skin))
                m_skins[key] = skin = new Skin(lookAndFeel.SkinName);
            return skin;
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        public string SkinName { get; set; } = string.Empty;
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel() { }

        public DefaultLookAndFeel(IContainer container) => container?.Add(this);

        public UserLookAndFeel LookAndFeel => UserLookAndFeel.Default;
    }

    public static class LookAndFeelHelper
    {
        /// <summary>Repaints every open form, so that changed skin values show.</summary>
        public static void ForceDefaultLookAndFeelChanged()
        {
            foreach (Form form in Application.OpenForms)
                form.Invalidate(true);
        }
    }

    /// <summary>The painters of the flat look; subclasses choose the button painter.</summary>
    public class UltraFlatLookAndFeelPainters
    {
        private ObjectPainter m_button;

        public UltraFlatLookAndFeelPainters(UserLookAndFeel owner) => Owner = owner;

        public UserLookAndFeel Owner { get; }

        public ObjectPainter Button => m_button ?? (m_button = CreateButtonPainter());

        protected virtual ObjectPainter CreateButtonPainter() => new ObjectPainter();
    }
}

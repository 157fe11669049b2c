// Stand-in for the DevExpress WinForms controls that the add-in uses: plain Windows Forms
// subclasses. A skin is a name kept, not painted.
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.LookAndFeel;

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static readonly UserLookAndFeel Default = new UserLookAndFeel();

        public UserLookAndFeel()
        {
            UseDefaultLookAndFeel = true;
        }

        public string SkinName { get; set; }
        public bool UseDefaultLookAndFeel { get; set; }

        public void SetSkinStyle(string ASkinName)
        {
            SkinName = ASkinName;
        }
    }

    /// <summary>The application's default look and feel, as a designer component.</summary>
    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel(IContainer AContainer)
        {
            AContainer.Add(this);
        }

        public UserLookAndFeel LookAndFeel
        {
            get { return UserLookAndFeel.Default; }
        }
    }
}

namespace DevExpress.Skins
{
    public class SkinManager
    {
        public static readonly SkinManager Default = new SkinManager();
        private readonly List<Assembly> assemblies = new List<Assembly>();

        public void RegisterAssembly(Assembly AAssembly)
        {
            // The assembly is only recorded; no skins are loaded from it, whereas DevExpress
            // registers the skins the assembly holds so that they can be chosen by name.
            if (!assemblies.Contains(AAssembly))
                assemblies.Add(AAssembly);
        }
    }
}

namespace DevExpress.UserSkins
{
    /// <summary>The user-skin class of the assembly that holds the add-in's own skins.</summary>
    public class AblebitsSP
    {
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        private readonly UserLookAndFeel lookAndFeel = new UserLookAndFeel();

        public UserLookAndFeel LookAndFeel
        {
            get { return lookAndFeel; }
        }
    }

    public class SimpleButton : Button
    {
        private readonly UserLookAndFeel lookAndFeel = new UserLookAndFeel();

        public UserLookAndFeel LookAndFeel
        {
            get { return lookAndFeel; }
        }
    }

    /// <summary>A label that sizes itself to its text, as the real one does by default.</summary>
    public class LabelControl : Label
    {
        private readonly UserLookAndFeel lookAndFeel = new UserLookAndFeel();

        public LabelControl()
        {
            AutoSize = true;
        }

        public UserLookAndFeel LookAndFeel
        {
            get { return lookAndFeel; }
        }
    }

    /// <summary>The editor settings of a progress bar; its Maximum is the bar's.</summary>
    public class ProgressBarProperties : ISupportInitialize
    {
        private readonly ProgressBar owner;
        private readonly UserLookAndFeel lookAndFeel = new UserLookAndFeel();

        internal ProgressBarProperties(ProgressBar AOwner)
        {
            owner = AOwner;
        }

        public int Maximum
        {
            get { return owner.Maximum; }
            set { owner.Maximum = value; }
        }

        /// <summary>
        /// Only stored in this stub; in DevExpress it shows the bar's title text on the bar.
        /// </summary>
        public bool ShowTitle { get; set; }

        public UserLookAndFeel LookAndFeel
        {
            get { return lookAndFeel; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        private readonly ProgressBarProperties properties;

        public ProgressBarControl()
        {
            properties = new ProgressBarProperties(this);
        }

        public ProgressBarProperties Properties
        {
            get { return properties; }
        }

        /// <summary>The bar's value, held between zero and Maximum.</summary>
        public int Position
        {
            get { return Value; }
            set { Value = System.Math.Max(Minimum, System.Math.Min(Maximum, value)); }
        }
    }

    public class MarqueeProgressBarControl : ProgressBarControl
    {
        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
        }

        public object EditValue { get; set; }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string AText, string ACaption, MessageBoxButtons AButtons, MessageBoxIcon AIcon)
        {
            // Shows the standard Windows message box, drawn without any skin, unlike the
            // DevExpress box, which follows the current look and feel.
            return MessageBox.Show(AText, ACaption, AButtons, AIcon);
        }
    }
}

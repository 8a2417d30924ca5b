// Stand-in for the host's UI shell pieces: docking/tool windows and menu items (CalroVex.AppCommonContainer), the UI
// handler (CalroVex.General), message boxes on the console
// (CalroVex.Mercury.GeneralUI.TAMessageBox, CalroVex.Resources.Xaml.DialogsAndNotifiers.PostTAMessageBox), the
// real-time panel and camera panel (plain), the video capture control (plain), Prism regions (plain state) with the
// Unity container helper, and the host's message ids (RenmeDor.Msg). Plain: no windows are created.
using System;
using System.Collections.Generic;
using CalroVex.Mercury.GeneralUI;
using CalroVex.VideoCapture;

namespace CalroVex.General
{
    /// <summary>The host's UI handler given to a plug-in (marker).</summary>
    public interface IUIHandler
    {
    }
}

namespace CalroVex.AppCommonContainer
{
    /// <summary>A dockable tool window.</summary>
    public interface IDockCntrl
    {
    }

    public interface IToolWindowProvider
    {
        bool HandlesToolWindow(string key);
        IDockCntrl CreateToolWindow(string key);
    }

    public interface IToolWindowHost
    {
        void ToggleToolWindowViewState(string key);
    }

    /// <summary>A ribbon/menu command: its name and its state.</summary>
    public class MenuItemWrapper
    {
        public MenuItemWrapper(string menuCmd)
        {
            MenuCmd = menuCmd;
        }

        public string MenuCmd { get; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Checked { get; set; }

        public override string ToString() => $"{MenuCmd}: Enabled={Enabled} Visible={Visible}";
    }
}

namespace CalroVex.Resources.Xaml.DialogsAndNotifiers
{
    using System.Windows.Forms;

    /// <summary>The host's posted message box; in the console host it prints the question and reads the answer.</summary>
    public static class PostTAMessageBox
    {
        public static DialogResult Show(string caption, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var names = ButtonNames(buttons);
            var answer = ConsoleDialog.Ask(caption, text, icon.ToString(), names);
            return (DialogResult)Enum.Parse(typeof(DialogResult), answer);
        }

        internal static string[] ButtonNames(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { "OK", "Cancel" };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { "Abort", "Retry", "Ignore" };
                case MessageBoxButtons.YesNoCancel: return new[] { "Yes", "No", "Cancel" };
                case MessageBoxButtons.YesNo: return new[] { "Yes", "No" };
                case MessageBoxButtons.RetryCancel: return new[] { "Retry", "Cancel" };
                default: return new[] { "OK" };
            }
        }
    }

    /// <summary>Console dialog: prints "[icon] caption: text [A/B]" and reads a line from standard input; an answer
    /// is accepted by name or first letter (case-insensitive); empty input or end of input gives the first button.</summary>
    public static class ConsoleDialog
    {
        public static string Ask(string caption, string text, string icon, string[] buttons)
        {
            while (true)
            {
                Console.Out.WriteLine($"[{icon}] {caption}: {text} [{string.Join("/", buttons)}]");
                Console.Out.Flush();
                var line = Console.In.ReadLine();
                if (line == null || line.Trim().Length == 0)
                    return buttons[0];
                line = line.Trim();
                foreach (var b in buttons)
                    if (string.Equals(b, line, StringComparison.OrdinalIgnoreCase))
                        return b;
                foreach (var b in buttons)
                    if (char.ToUpperInvariant(b[0]) == char.ToUpperInvariant(line[0]))
                        return b;
            }
        }
    }
}

namespace CalroVex.Mercury.GeneralUI
{
    using CalroVex.AppCommonContainer;
    using CalroVex.Resources.Xaml.DialogsAndNotifiers;
    using WF = System.Windows.Forms;

    /// <summary>The host's message box (WinForms types); in the console host it asks on standard input.</summary>
    public static class TAMessageBox
    {
        public static WF.DialogResult Show(WF.IWin32Window owner, string caption, string text, WF.MessageBoxButtons buttons,
            WF.MessageBoxIcon icon) => Show(text, caption, buttons, icon);

        public static WF.DialogResult Show(string text, string caption, WF.MessageBoxButtons buttons, WF.MessageBoxIcon icon)
        {
            var names = PostTAMessageBox.ButtonNames(buttons);
            var answer = ConsoleDialog.Ask(caption, text, icon.ToString(), names);
            return (WF.DialogResult)Enum.Parse(typeof(WF.DialogResult), answer);
        }
    }

    /// <summary>Tool window hosting the instrument's real-time control panel (plain: holds the element and width).</summary>
    public class MercuryRealTimePanel : IDockCntrl
    {
        public MercuryRealTimePanel(System.Windows.UIElement content)
        {
            Content = content;
        }

        public System.Windows.UIElement Content { get; }
        public double InitialWidth { get; set; }
        public double Width { get; private set; }

        public void ResetWidth()
        {
            Width = InitialWidth;
        }
    }

    /// <summary>Tool window showing the cell camera (plain).</summary>
    public class CameraPanel : IDockCntrl
    {
        public CameraPanel(VideoCaptureControlEx capture)
        {
            Capture = capture;
        }

        public VideoCaptureControlEx Capture { get; }
    }
}

namespace CalroVex.VideoCapture
{
    /// <summary>Camera capture control (plain: remembers the camera and whether it is capturing).</summary>
    public class VideoCaptureControlEx
    {
        public VideoCaptureControlEx(string cameraName)
        {
            CameraName = cameraName;
        }

        public string CameraName { get; }
        public bool IsCapturing { get; private set; }

        public void SelectCamera()
        {
            IsCapturing = CameraName != null;
        }

        public void Stop()
        {
            IsCapturing = false;
        }
    }
}

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
    }

    /// <summary>Plain region manager: known views and the view each region shows.</summary>
    public class RegionManager : IRegionManager
    {
        public HashSet<string> Views { get; } = new HashSet<string>();
        public Dictionary<string, string> Regions { get; } = new Dictionary<string, string>();

        public void RegisterView(string view) => Views.Add(view);

        public void RequestNavigate(string regionName, string source)
        {
            Regions[regionName] = source;
        }
    }
}

namespace Prism.Unity
{
    using global::Unity;

    public static class UnityContainerHelper
    {
        public static T TryResolve<T>(this IUnityContainer container) where T : class
        {
            if (container == null || !container.IsRegistered(typeof(T)))
                return null;
            return (T)container.Resolve(typeof(T), null);
        }
    }
}

namespace Prism.Events
{
}

namespace RenmeDor
{
    /// <summary>Host message ids.</summary>
    public enum Msg : ushort
    {
        OK = 0,
        MercPPSUnhandledError = 0x5001,
        MercPPSNumTracesExceeded = 0x5002,
        MercuryResultAnalysisCalNoAlphaFound = 0x5003
    }
}

namespace TA.Utils
{
}

namespace CalroVex.Interface
{
}

namespace CalroVex.AppCommonPublicInterfaces
{
}

namespace CalroVex.MercuryCommonUI.Results.Common.CalibrationBase
{
}

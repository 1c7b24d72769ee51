// Stand-in for the engine's Sandbox.Game.GUI: message boxes, a screen that calls its callback when answered.
using System;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;

namespace Sandbox.Game.GUI
{
    public enum MyMessageBoxButtons
    {
        OK,
        OKCANCEL,
        YESNO,
        YESNOCANCEL,
        ABORTRETRYIGNORE,
        RETRYCANCEL,
        None,
        YesNo = YESNO,
        YesNoCancel = YESNOCANCEL,
    }

    public enum MyMessageBoxIcon
    {
        None,
        Error,
        Warning,
        Question,
        Information,
        Info = Information,
        WARNING = Warning,
    }

    public enum MyMessageBoxDefaultButton
    {
        Button1,
        Button2,
        Button3,
        ButtonWithFocus,
        BUTTON1 = Button1,
        BUTTON2 = Button2,
        ButtonYes = Button1,
        DefaultButton2 = Button2,
    }

    public enum MyMessageBoxButtonType
    {
        Button_1,
        Button_2,
        Button_3,
    }

    public enum MyDialogResult
    {
        OK,
        Cancel,
        Yes,
        No,
        Abort,
        Retry,
    }

    public delegate void ResultDelegate(MyDialogResult result);

    public interface IMyMessageBoxImplementation
    {
        MyMessageBox Show(string text, string caption, MyMessageBoxButtons buttons, MyMessageBoxIcon icon, MyMessageBoxDefaultButton defaultButton, ResultDelegate resultCallback);
    }

    public class MyMessageBox : MyGuiScreenBase
    {
        public static IMyMessageBoxImplementation MessageBoxImplementation { get; set; }

        public virtual string Text { get; set; }
        public MyMessageBoxButtons Buttons { get; set; }
        public MyMessageBoxIcon Icon { get; set; }
        public MyMessageBoxDefaultButton DefaultButton { get; set; }
        public ResultDelegate ResultCallback { get; set; }

        public override string GetFriendlyName() => "MyMessageBox";

        public virtual void SetButtonText(int buttonIndex, string text) { }

        public virtual void SetButtonText(int buttonIndex, MyStringId text) => SetButtonText(buttonIndex, text.String);

        public void SetButtonText(MyMessageBoxButtonType button, MyStringId text) => SetButtonText((int)button, text);

        public void Answer(MyDialogResult result)
        {
            ResultCallback?.Invoke(result);
            CloseScreen();
        }

        public void Cancel() => Answer(MyDialogResult.Cancel);

        public static MyMessageBox Show(string text, string caption, MyMessageBoxButtons buttons = MyMessageBoxButtons.OK,
            MyMessageBoxIcon type = MyMessageBoxIcon.None, MyMessageBoxDefaultButton defaultButton = MyMessageBoxDefaultButton.Button1,
            ResultDelegate resultCb = null, ResultDelegate callback = null)
        {
            resultCb ??= callback;
            if (MessageBoxImplementation != null)
                return MessageBoxImplementation.Show(text, caption, buttons, type, defaultButton, resultCb);
            var box = new MyMessageBox { Text = text, Buttons = buttons, Icon = type, DefaultButton = defaultButton, ResultCallback = resultCb };
            MyGuiSandbox.AddScreen(box);
            return box;
        }

        public static MyMessageBox Show(MyStringId text, MyStringId caption, MyMessageBoxButtons buttons = MyMessageBoxButtons.OK,
            MyMessageBoxIcon type = MyMessageBoxIcon.None, MyMessageBoxDefaultButton defaultButton = MyMessageBoxDefaultButton.Button1,
            ResultDelegate resultCb = null, ResultDelegate callback = null) =>
            Show(MyTexts.GetString(text), MyTexts.GetString(caption), buttons, type, defaultButton, resultCb ?? callback);
    }

}

// Stand-in for the Windows Phone platform: message boxes; the phone prints them and answers OK.
using System;

namespace System.Windows
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.Out.WriteLine("message box: " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }
}

/*
 * A messenger dialog message that also carries an arbitrary Model object, so the receiver that
 * shows the dialog can use that data. Each constructor passes its arguments straight to
 * DialogMessage, whose callback receives the MessageBoxResult the user picked.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    public class CustomDialogMsg : DialogMessage
    {
        public CustomDialogMsg(string content, Action<MessageBoxResult> callback)
        : base(content, callback) { }

        public CustomDialogMsg(object sender, string content, Action<MessageBoxResult> callback)
            : base(sender, content, callback) { }

        public CustomDialogMsg(object sender, object target, string content, Action<MessageBoxResult> callback)
            : base(sender, target, content, callback) { }
        public object Model { get; set; }
    }
}

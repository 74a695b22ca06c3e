// Stands in for MvvmLight's DialogMessage (namespace GalaSoft.MvvmLight.Messaging), which MvvmLightLibs 5.4
// no longer ships: a message whose content is a text and whose receiver answers through the callback.
using System;
using System.Windows;

namespace GalaSoft.MvvmLight.Messaging
{
    public class DialogMessage : GenericMessage<string>
    {
        public DialogMessage(string content, Action<MessageBoxResult> callback)
            : base(content)
        {
            Callback = callback;
        }

        public DialogMessage(object sender, string content, Action<MessageBoxResult> callback)
            : base(sender, content)
        {
            Callback = callback;
        }

        public DialogMessage(object sender, object target, string content, Action<MessageBoxResult> callback)
            : base(sender, target, content)
        {
            Callback = callback;
        }

        public Action<MessageBoxResult> Callback { get; private set; }
    }
}

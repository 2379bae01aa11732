// Stand-in for Prism (not served by the package registry here): the interaction requests this program calls.
using System;

namespace Prism.Interactivity.InteractionRequest
{
    public interface INotification
    {
        string Title { get; set; }
        object Content { get; set; }
    }

    public interface IConfirmation : INotification
    {
        bool Confirmed { get; set; }
    }

    public class Notification : INotification
    {
        public string Title { get; set; }
        public object Content { get; set; }
    }

    public class Confirmation : Notification, IConfirmation
    {
        public bool Confirmed { get; set; }
    }

    /// <summary>A view model shown by an interaction request gets the notification and a way to close.</summary>
    public interface IInteractionRequestAware
    {
        INotification Notification { get; set; }
        Action FinishInteraction { get; set; }
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(INotification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public INotification Context { get; }
        public Action Callback { get; }
    }

    public class InteractionRequest<T> where T : INotification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context) => Raise(context, c => { });

        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback?.Invoke(context)));
        }
    }
}

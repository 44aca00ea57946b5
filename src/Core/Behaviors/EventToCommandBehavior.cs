/*
 * Connects any named view event to an ICommand through reflection. On attach it looks up the
 * event, builds a delegate to OnEvent of that event's handler type and subscribes it; on detach it
 * unsubscribes. It also mirrors the view's binding context, so a binding on Command resolves
 * against the same object as the view.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace zenvevan.Core.Behaviors
{
    /// <summary>
    /// Runs Command, with the event's arguments, each time the view raises the event named by
    /// EventName. The command binds against the view's binding context.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private EventInfo eventInfo;
        private Delegate eventHandler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // A behavior does not inherit its view's binding context, so the context is copied now
            // and again on every later change.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += View_BindingContextChanged;

            // EventName is read only here, so changing it after attachment has no effect, and a
            // name the view lacks throws.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (eventInfo == null)
                throw new ArgumentException($"EventToCommandBehavior: {bindable.GetType().Name} has no event {EventName}.");

            // The delegate can be created because OnEvent's (object, EventArgs) signature accepts
            // any handler type whose arguments derive from EventArgs.
            eventHandler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.BindingContextChanged -= View_BindingContextChanged;
            eventInfo?.RemoveEventHandler(bindable, eventHandler);
        }

        private void View_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((BindableObject)sender).BindingContext;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // With no command, or with one whose CanExecute refuses the event's arguments, the
            // event is ignored.
            if (Command != null && Command.CanExecute(e))
                Command.Execute(e);
        }
    }
}

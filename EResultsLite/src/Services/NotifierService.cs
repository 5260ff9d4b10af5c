/*
 * Shows toast notifications: each public method publishes the message and its severity on an event
 * subscribed on the UI thread, so callers on any thread can notify and the ToastPopUp is still
 * created on the UI thread. The subscription is made in the constructor, so notifications only
 * appear once an instance exists.
 */
using System;
using System.Windows.Media;
using EResultsLite.Common;
using Mantin.Controls.Wpf.Notification;
using Prism.Events;

namespace EResultsLite.Services
{
    public class NotifierService : INotifierService
    {
        private readonly IEventAggregator _eventAggregator;

        public NotifierService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<ToUiThreadEvent>().Subscribe(OnNotify, ThreadOption.UIThread);
        }

        public void Critical(string message)
        {
            Notify(message, NotificationType.Critical);
        }

        public void Error(string message)
        {
            Notify(message, NotificationType.Error);
        }

        public void Info(string message)
        {
            Notify(message, NotificationType.Information);
        }

        public void Warning(string message)
        {
            Notify(message, NotificationType.Warning);
        }

        private void Notify(string message, NotificationType type)
        {
            _eventAggregator.GetEvent<ToUiThreadEvent>().Publish(new Tuple<string, NotificationType>(message, type));
        }

        private void OnNotify(Tuple<string, NotificationType> @event)
        {
            // Every toast has the same title, a black border and white text; only the background
            // depends on the severity.
            new ToastPopUp("EResults Lite", @event.Item1, @event.Item2)
            {
                Background = GetBackgroundBasedOnType(@event.Item2),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
                FontColor = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))
            }.Show();
        }

        /// <summary>
        /// Both gradient stops use one colour, so each brush paints a solid fill; Information and
        /// any other type fall to the default colour.
        /// </summary>
        private static LinearGradientBrush GetBackgroundBasedOnType(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.Critical:
                    return new LinearGradientBrush(Color.FromArgb(255, 220, 20, 60), Color.FromArgb(255, 220, 20, 60), 90);
                case NotificationType.Error:
                    return new LinearGradientBrush(Color.FromArgb(255, 255, 0, 0), Color.FromArgb(255, 255, 0, 0), 90);
                case NotificationType.Warning:
                    return new LinearGradientBrush(Color.FromArgb(255, 255, 165, 0), Color.FromArgb(255, 255, 165, 0), 90);
                default:
                    return new LinearGradientBrush(Color.FromArgb(255, 0, 127, 255), Color.FromArgb(255, 0, 127, 255), 90);
            }
        }

        /// <summary>
        /// Private, so no other class can get this event from the aggregator.
        /// </summary>
        private class ToUiThreadEvent : PubSubEvent<Tuple<string, NotificationType>>
        {
        }
    }
}

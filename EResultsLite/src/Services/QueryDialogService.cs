/*
 * Asks the UI for messages, confirmations and text input by publishing request objects through the
 * event aggregator; the subscriber that shows the dialog holds the callback, so answers come back
 * only through it.
 */
using System;
using System.Windows;
using EResultsLite.Events;
using EResultsLite.Services.Interfaces;
using Prism.Events;

namespace EResultsLite.Services
{
    public class QueryDialogService : IQueryDialogService
    {
        private readonly IEventAggregator _eventAggregator;

        public QueryDialogService(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Info(string message)
        {
            _eventAggregator.GetEvent<ConfirmRequestEvent>().Publish(new ConfirmObject
            {
                Buttons = MessageBoxButton.OK,
                Message = message,
                Image = MessageBoxImage.Asterisk
            });
        }

        /// <summary>
        /// This overload publishes on ConfirmWithResultRequestEvent with no icon and hands the
        /// callback the answer as a bool?, so a No or a null can be acted on.
        /// </summary>
        public void YesNoConfirm(string message, Action<bool?> resultCallback)
        {
            _eventAggregator.GetEvent<ConfirmWithResultRequestEvent>().Publish(new ConfirmWithResultObject
            {
                Buttons = MessageBoxButton.YesNo,
                Message = message,
                ConfirmedCallback = resultCallback
            });
        }

        /// <summary>
        /// This overload publishes on ConfirmRequestEvent with a question icon; its callback takes
        /// no answer, so it is set as the confirmed callback only.
        /// </summary>
        public void YesNoConfirm(string message, Action yesCallback)
        {
            _eventAggregator.GetEvent<ConfirmRequestEvent>().Publish(new ConfirmObject
            {
                Buttons = MessageBoxButton.YesNo,
                Message = message,
                Image = MessageBoxImage.Question,
                ConfirmedCallback = yesCallback
            });
        }

        public void TextQuery(string query, Action<string> resultCallback)
        {
            _eventAggregator.GetEvent<TextQueryEvent>().Publish(new TextQueryObject
            {
                Title = query,
                SelectedTextCallback = resultCallback
            });
        }
    }
}

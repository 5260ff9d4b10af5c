/*
 * Base for bindable models that report every property assignment through Prism's event aggregator
 * once ObserveChanges has supplied an aggregator and an identifier. Until then, or while
 * EnableEvents(false) is in force, assignments behave like plain BindableBase.
 */
using EResultsLite.Events;
using Prism.Events;
using Microsoft.Practices.Prism.Mvvm;
using System.Runtime.CompilerServices;

namespace EResultsLite.Helpers
{
    public abstract class BindableModel<TBase> : BindableBase
    {
        private IEventAggregator _eventAggregator;

        private bool _enableEvents = true;

        public string Identifier { get; private set; }

        public void EnableEvents(bool enable)
        {
            _enableEvents = enable;
        }

        public void ObserveChanges(IEventAggregator eventAggregator, string identifier = null)
        {
            _eventAggregator = eventAggregator;
            Identifier = identifier;
        }

        protected override bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // The event is published before the base call, so OriginalValue still holds the old
            // value, and it is sent even when the new value equals the old one.
            if (_enableEvents) 
            { 
                _eventAggregator?.GetEvent<ModelUpdated<TBase>>().Publish(new ModelUpdatedEvent()
                {
                    PropertyName = propertyName,
                    OriginalValue = storage,
                    UpdatedObject = this,
                    Identifier = Identifier
                });
            }
            
            return base.SetProperty(ref storage, value, propertyName);
        }
    }
}

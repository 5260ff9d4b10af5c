/*
 * Backs the person register grid. It searches by text or numeric id, lists loan cards, and adds,
 * saves and deletes people through IPersonRegisterService. Each person put in Items is passed to
 * ObserveChanges with the "PersonRegisterView" identifier. Their edits arrive as ModelUpdated
 * events, which OnPersonUpdated turns into an add (empty Id) or an update. ClearGrid re-registers
 * rows with an empty identifier before emptying the list. A PersonRegisterBusyEvent of true blocks
 * editing and clears the grid. The async void handlers catch their own exceptions, log them and
 * show a generic error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using EResultsLite.Common;
using EResultsLite.Common.Logger;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Prism.Events;
using Person = EResultsLite.DTO.Person;

namespace EResultsLite.Views.PersonRegisterView
{
    public class PersonRegisterViewViewModel : BindableBase
    { 
        private readonly IPersonRegisterService _personRegisterService;
        private readonly IEventAggregator _eventAggregator;
        private readonly INotifierService _notifierService;
        private readonly ILogger _logger;

        private string _searchText;
        private bool _searching;
        private Person _selectedPerson;
        private string _searchResultsInfoMessage;
        private bool _allowEdit;

        /// <summary>
        /// Grid rows; OnAddPerson adds a new row only when no row has an empty Id.
        /// </summary>
        public ObservableCollection<Person> Items { get; }

        /// <summary>
        /// Display text for each competitor type; Unknown shows as empty text.
        /// </summary>
        public Dictionary<Common.Model.Competitor.Type, string> PersonTypes { get; }

        public DelegateCommand SearchCommand { get; }

        public DelegateCommand SearchLoanCardsCommand { get; }

        public DelegateCommand AddPersonCommand { get; }

        public DelegateCommand DeletePersonCommand { get; }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        } 

        public bool Searching
        {
            get => _searching;
            set => SetProperty(ref _searching, value);
        }

        public Person SelectedPerson
        {
            get => _selectedPerson;
            set => SetProperty(ref _selectedPerson, value);
        }

        public string SearchResultsInfoMessage
        {
            get => _searchResultsInfoMessage;
            set => SetProperty(ref _searchResultsInfoMessage, value);
        }

        /// <summary>
        /// Starts true in the constructor and is false while the register reports itself busy.
        /// </summary>
        public bool AllowEdit
        {
            get => _allowEdit; 
            set => SetProperty(ref _allowEdit, value);
        }

        public PersonRegisterViewViewModel(IPersonRegisterService personRegisterService,
            IEventAggregator eventAggregator,
            INotifierService notifierService,
            ILogger logger)
        {
            _personRegisterService = personRegisterService;
            _eventAggregator = eventAggregator;
            _notifierService = notifierService;
            _logger = logger;
            AllowEdit = true;

            Items = new ObservableCollection<Person>();
            SearchCommand = new DelegateCommand(OnSearchButtonPress);
            SearchLoanCardsCommand = new DelegateCommand(OnSearchLoanCardsButtonPress);
            AddPersonCommand = new DelegateCommand(OnAddPerson);
            DeletePersonCommand = new DelegateCommand(OnDeletePerson);
            
            PersonTypes = GetPersonTypes();

            // Only events whose identifier is "PersonRegisterView", the tag this class passes to
            // ObserveChanges, are handled, on the UI thread. The false argument keeps just a weak
            // reference to this handler.
            _eventAggregator
                .GetEvent<Events.ModelUpdated<Person>>()
                .Subscribe(OnPersonUpdated, ThreadOption.UIThread, false, e => e.Identifier == "PersonRegisterView");

            _eventAggregator
                .GetEvent<Events.PersonRegisterBusyEvent>()
                .Subscribe(OnPersonRegisterBusy, ThreadOption.UIThread);
        }

        private void OnPersonRegisterBusy(bool busy)
        {
            // Busy clears the grid, so no rows remain to edit, and editing stays off until a false
            // event arrives.
            if (busy)
            {
                AllowEdit = false;
                ClearGrid();
            }
            else
            {
                AllowEdit = true;
            }
        }

        /// <summary>
        /// Public so the view's Delete key can call it. A row with an empty Id was never stored, so
        /// it is only removed from the grid without a service call.
        /// </summary>
        public async void OnDeletePerson()
        {
            try
            {
                if (SelectedPerson == null)
                {
                    return;
                }

                if (SelectedPerson.Id != Guid.Empty)
                {
                    await _personRegisterService.DeletePersonAsync(SelectedPerson);
                }

                // Single throws when no row, or more than one row, has this Id; the catch below
                // then logs and shows the generic error.
                var toRemove = Items.Single(i => i.Id == SelectedPerson.Id);

                var indexToRemove = Items.IndexOf(toRemove);

                Items.Remove(toRemove);

                // Selection moves to the row that slid into the removed slot, or to the new last
                // row. For example, removing index 4 of 5 rows leaves Count 4, so index 4 becomes
                // 3. Removing the only row gives -1, which is clamped to 0, and Count 0 then
                // selects null.
                if (indexToRemove == Items.Count)
                {
                    indexToRemove--;
                }

                if (indexToRemove < 0)
                {
                    indexToRemove = 0;
                }

                SelectedPerson = Items.Count > 0 ? Items[indexToRemove] : null;
            }
            catch (Exception e)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), e);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }

        private void OnAddPerson()
        {
            // A row still holding an empty Id blocks another new row, so at most one unsaved
            // person exists at a time.
            var existingNew = Items.Any(i => i.Id == Guid.Empty);

            if (existingNew)
            {
                return;
            }

            var person = new Person();

            // Registered before being added, so edits to the new row reach OnPersonUpdated.
            person.ObserveChanges(_eventAggregator, "PersonRegisterView");

            Items.Add(person);
        }

        /// <summary>
        /// Each accepted change event makes one service call. An empty Id means the row came from
        /// OnAddPerson and is added together with its card; any other Id updates the stored person.
        /// </summary>
        private async void OnPersonUpdated(Events.ModelUpdatedEvent model)
        {
            try
            {
                if (!(model.UpdatedObject is Person person))
                {
                    return;
                }

                if (person.Id == Guid.Empty)
                {
                    await _personRegisterService.AddPersonAsync(person, person.Card);
                }
                else
                {
                    await _personRegisterService.UpdatePersonAsync(person);
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), e);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }

        public void Init(TextBox searchBox)
        {
        }

        /// <summary>
        /// Public so the view's Enter key can call it. Blank search text does nothing. Searching is
        /// set by DoSearchAsync and reset either by ShowResults or by the catch below.
        /// </summary>
        public async void OnSearchButtonPress()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SearchText))
                {
                    return;
                }

                ClearGrid();
                var result = await DoSearchAsync(SearchText, default(CancellationToken));
                ShowResults(result);
            }
            catch (Exception e)
            {
                Searching = false;
                _logger.Error(MethodInfo.GetCurrentMethod(), e);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }

        private void ClearGrid()
        {
            // Selection is cleared first so it never points at a removed row.
            SelectedPerson = null;

            foreach (var item in Items)
            {
                // Re-registers the row with no aggregator and an empty identifier, which the
                // constructor's subscription filter does not accept.
                item.ObserveChanges(null, string.Empty);
            }

            Items.Clear();
        }

        /// <summary>
        /// Lists loan cards without a search term, clearing any earlier info message first.
        /// </summary>
        private async void OnSearchLoanCardsButtonPress()
        {
            try
            {
                ClearGrid();
                SearchResultsInfoMessage = string.Empty;
                var result = await DoLoanCardsSearchAsync(default(CancellationToken));
                ShowResults(result);
            }
            catch (Exception e)
            {
                Searching = false;
                _logger.Error(MethodInfo.GetCurrentMethod(), e);
                _notifierService.Error(Properties.Resources.UnexpectedError);
            }
        }

        private async Task<PersonRegisterSearchResult> DoSearchAsync(string searchString, CancellationToken token)
        {
            Searching = true;

            // Text that parses as an int, such as "1234", is looked up as an id through FindAsync,
            // without the token. Any other text, such as "abc", goes to SearchPeopleAsync.
            if (int.TryParse(searchString, out var id))
            {
                return await _personRegisterService.FindAsync(id);
            }

            return await _personRegisterService.SearchPeopleAsync(searchString, token);
        }

        private async Task<PersonRegisterSearchResult> DoLoanCardsSearchAsync(CancellationToken token)
        {
            Searching = true;

            return await _personRegisterService.FindLoanCardsAsync();
        }

        private void ShowResults(PersonRegisterSearchResult result)
        {
            // Clears again so results replace, not append to, whatever the grid held.
            ClearGrid();

            foreach (var person in result.FoundPersons)
            {
                Items.Add(person);
                person.ObserveChanges(_eventAggregator, "PersonRegisterView");
            }

            var showing = result.FoundPersons.Count();

            // When the service reports more matches than it returned, such as 50 of 230, the
            // message shows "50/230" between the showing and refine-search texts. Equal counts
            // clear the message.
            if (result.TotalCount != showing)
            {
                SearchResultsInfoMessage =
                    $"{Properties.Resources.Showing} {showing}/{result.TotalCount}. {Properties.Resources.RefineSearchTerms}.";
            }
            else
            {
                SearchResultsInfoMessage = string.Empty;
            }

            Searching = false;
        }

        private static Dictionary<Common.Model.Competitor.Type, string> GetPersonTypes()
        {
            return new Dictionary<Common.Model.Competitor.Type, string>
            {
                {Common.Model.Competitor.Type.Unknown, string.Empty},
                {Common.Model.Competitor.Type.Man, Properties.Resources.CompetitorTypeMan},
                {Common.Model.Competitor.Type.Woman, Properties.Resources.CompetitorTypeWoman},
                {Common.Model.Competitor.Type.Boy, Properties.Resources.CompetitorTypeBoy},
                {Common.Model.Competitor.Type.Girl, Properties.Resources.CompetitorTypeGirl}
            };
        }
    }
}

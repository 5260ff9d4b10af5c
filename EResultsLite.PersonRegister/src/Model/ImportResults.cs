/*
 * Carries the outcome of one register import: the source type, a creation date string, an
 * information text and the person and club lists. The import handlers fill it in, and every field
 * is set once by the constructor.
 */
using System.Collections.Generic;
namespace EResultsLite.PersonRegister.Model
{

    public class ImportResults
    {

        public readonly PersonRegisterImportTypes Type;

        public List<RegisterPerson> Persons { get; private set; }
        public List<RegisterClub> Clubs { get; private set; }

        /// <summary>
        /// The handlers pass an unpadded day.month.year string built from the local clock.
        /// </summary>
        public readonly string CreationDate = "";

        public readonly string InfoText = "";
        public ImportResults(PersonRegisterImportTypes type, string creationDate, string infoText, List<RegisterPerson> persons, List<RegisterClub> clubs)
        {
            this.Type = type;
            CreationDate = creationDate;
            InfoText = infoText;
            this.Persons = persons;
            this.Clubs = clubs;
        }
    }
}

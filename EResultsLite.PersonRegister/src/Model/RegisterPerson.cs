/*
 * Holds one register entry. It keeps a name, a club, a card number and whether the card is a loan,
 * a classification and an optional identifier.
 */
using System;

namespace EResultsLite.PersonRegister.Model
{

    public class RegisterPerson
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ClubName { get; set; }

        public int Card { get; set; }

        public bool LoanCard { get; set; }

        /// <summary>
        /// Holds PersonType cast to int, so the values are Unknown 0, Boy 1, Girl 2, Man 3, Woman
        /// 4. These values are not the same as the codes in the CSV type column.
        /// </summary>
        public int Type { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// The parameterless constructor leaves Id as Guid.Empty. Both import handlers also leave
        /// Id empty, because they use the constructor without an id.
        /// </summary>
        public RegisterPerson() { }

        public RegisterPerson(string name, string clubName, int card, bool loanCard, PersonType type, string identifier)
        {
            this.Name = name;
            this.ClubName = clubName;
            this.Card = card;
            this.LoanCard = loanCard;
            this.Type = (int)type;
            this.Identifier = identifier;
        }

        public RegisterPerson(Guid id, string name, string clubName, int card, bool loanCard, PersonType type, string identifier)
        {
            this.Id = id;
            this.Name = name;
            this.ClubName = clubName;
            this.Card = card;
            this.LoanCard = loanCard;
            this.Type = (int) type;
            this.Identifier = identifier;
        }

        /// <summary>
        /// The order of these members fixes the stored int values of Type. Reordering them would
        /// change the meaning of stored records.
        /// </summary>
        public enum PersonType
        {
            Unknown,
            Boy,
            Girl,
            Man,
            Woman
        }
    }
}

/*
 * Checks card parsing and result reading on one fixed card record. Each reader type turns the
 * record into the same card number, read time and punch codes. The Emit250 result reader accepts
 * the record against a three-control course, then rejects it once a control the card never punched
 * is inserted. Time rounding carries past midnight into the next day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EResults.CardDataManagement;
using EResults.CardDataManagement.DataParser;
using EResults.CardDataManagement.ResultReaders;
using EResultsLite.Common.Model;
using Xunit;

namespace EResultsLite.Tests
{
    public class CardDataTests
    {
        /// <summary>
        /// From the tenth field on, the record holds code and time pairs: 31 at 600, 32 at 1200,
        /// 100 at 3600 and 250 at 3630. The asserts read the quoted field as the card number and
        /// the sixth field as the read time.
        /// </summary>
        private const string Record = "E,0,0,\"409722\",0,10:30:30,0,0,0,31,600,32,1200,100,3600,250,3630";

        [Theory]
        [InlineData(CardReaderType.Emit250)]
        [InlineData(CardReaderType.EmitEmitag)]
        [InlineData(CardReaderType.SportIdent)]
        public void ParsesRecordForEachReaderType(CardReaderType type)
        {
            var card = CardDataParserFactory.CreateParser(type).Parse(Record);

            Assert.Equal(type, card.CardType);
            Assert.Equal(409722, card.CardNo);
            Assert.Equal(new TimeSpan(10, 30, 30), card.CardReadTime.TimeOfDay);
            Assert.Equal(new[] { "31", "32", "100", "250" }, card.Punches.Select(p => p.Code));
        }

        [Fact]
        public void ResultReaderChecksOrderAndTime()
        {
            var card = CardDataParserFactory.CreateParser(CardReaderType.Emit250).Parse(Record);
            var course = new Course(Guid.NewGuid(), "A", 2.5, new List<Control>
            {
                new Control(1, "31", new List<string> { "31" }),
                new Control(2, "32", new List<string> { "32" }),
                new Control(3, "100", new List<string> { "100" }),
            }, 1);
            var reader = ResultReaderFactory.Create(CardReaderType.Emit250);

            var result = reader.Read(card, course, "09:30:00");

            Assert.True(result.CorrectPunches);
            Assert.Equal(3, result.CorrectPunchesCount);
            // 3600 is the time the record pairs with code 100, the last control of the course.
            Assert.Equal(3600, result.ResultTime);

            // Code 33 is put second in the course but never appears on the card, so the same
            // punches now fail the order check.
            course.Controls.Insert(1, new Control(2, "33", new List<string> { "33" }));
            Assert.False(reader.Read(card, course).CorrectPunches);
        }

        [Fact]
        public void RoundingJustBeforeMidnightGivesTheNextDay()
        {
            // 23:59:59.600 rounded with a step of 1000 carries up to the following midnight, so
            // the day changes as well as the time.
            var rounded = new CalculationsHelper().RoundTime(new DateTime(2024, 5, 31, 23, 59, 59, 600), 1000);

            Assert.Equal(new DateTime(2024, 6, 1), rounded);
        }
    }
}

/*
 * A course of the competition with its controls in order, the competitors still to finish and
 * the results read. The changing methods leave this course as it is and return a changed copy, so
 * a list of courses can be replaced wholesale.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;

namespace EResultsLite.Common.Model
{
    [DataContract]
    public class Course
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public double Length { get; set; }

        [DataMember]
        public bool Editable { get; set; }

        [DataMember]
        public int OrderNumber { get; set; }

        [DataMember]
        public List<Control> Controls { get; set; }

        public ImmutableList<Competitor> Competitors { get; private set; } = ImmutableList<Competitor>.Empty;
        public ImmutableList<CourseResult> Results { get; private set; } = ImmutableList<CourseResult>.Empty;

        // The files hold the two immutable lists as plain lists.
        [DataMember(Name = "Competitors")]
        private List<Competitor> CompetitorList
        {
            get => Competitors.ToList();
            set => Competitors = value?.ToImmutableList() ?? ImmutableList<Competitor>.Empty;
        }

        [DataMember(Name = "Results")]
        private List<CourseResult> ResultList
        {
            get => Results.ToList();
            set => Results = value?.ToImmutableList() ?? ImmutableList<CourseResult>.Empty;
        }

        public Course()
        {
            Controls = new List<Control>();
        }

        public Course(Guid id, string name, bool editable) : this()
        {
            Id = id;
            Name = name;
            Editable = editable;
        }

        public Course(Guid id, string name, double length, List<Control> controls, int orderNumber)
        {
            Id = id;
            Name = name;
            Length = length;
            Controls = controls;
            OrderNumber = orderNumber;
            Editable = true;
        }
    
        public Course AddCompetitor(Competitor competitor) => With(c => c.Competitors = Competitors.Add(competitor));

        public Course RemoveCompetitor(Competitor competitor) => With(c => c.Competitors = Competitors.Remove(competitor));

        /// <summary>
        /// Puts the given competitor in place of the one with the same id.
        /// </summary>
        public Course UpdateCompetitor(Competitor competitor) =>
            With(c => c.Competitors = Competitors.Replace(Competitors.Find(p => p.Id == competitor.Id), competitor));

        public Course AddResult(CourseResult result) => With(c => c.Results = Results.Add(result));

        public Course RemoveResult(CourseResult result) => With(c => c.Results = Results.Remove(result));

        public Course SetOrder(int order) => With(c => c.OrderNumber = order);

        public Course UpdateCourseData(string name, double length, List<Control> controls, int orderNumber) =>
            With(c =>
            {
                c.Name = name;
                c.Length = length;
                c.Controls = controls;
                c.OrderNumber = orderNumber;
            });

        private Course With(Action<Course> change)
        {
            var course = (Course)MemberwiseClone();
            change(course);
            return course;
        }
    }
}

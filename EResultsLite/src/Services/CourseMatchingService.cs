/*
 * Picks the course a read card fits best: each editable course with at least one control is read
 * against the card by the result reader for the card's type, and among the reads reporting correct
 * punches the highest correct-punch count wins. Returns null when the card has no type or no
 * course matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EResults.CardDataManagement.Model;
using EResults.CardDataManagement.ResultReaders;
using EResultsLite.Services.Interfaces;
using Course = EResultsLite.DTO.Course;

namespace EResultsLite.Services
{
    public class CourseMatchingService: ICourseMatchingService
    {
        private readonly IWorkplaceService _workplaceService;

        public CourseMatchingService(IWorkplaceService workplaceService)
        {
            _workplaceService = workplaceService;
        }

        public Course GetMatchingCourse(CardData data)
        {
            if (!(data.CardType is {} type)) return null;
            var resultReader = ResultReaderFactory.Create(type);
            var correctPunches = new List<Tuple<int, Course>>();
            foreach (var course in _workplaceService.GetCourses().Where(c => (c.Editable && c.Controls.Any())))
            {
                var result = resultReader.Read(data, course);
                if (result.CorrectPunches)
                {
                    correctPunches.Add(new Tuple<int, Course>(
                        result.CorrectPunchesCount,
                        new Course(course)));
                }
            }

            if (!correctPunches.Any()) return null;
            // Ties go to the earliest course in GetCourses order; e.g. counts 5, 7 and 7 return
            // the first course with 7.
            var maxCorrectPunches = correctPunches.Max(c => c.Item1);
            return correctPunches
                .First(c => c.Item1 == maxCorrectPunches)
                .Item2;
        }
    }
}

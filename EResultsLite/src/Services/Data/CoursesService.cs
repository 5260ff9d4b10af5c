/*
 * Maps courses held by the workplace service to the DTO Course used by the UI and back, and
 * creates, updates, counts and deletes them. In the DTO, control codes travel as one
 * comma-separated string. When saved, that string is split into controls numbered from 1. Each
 * lookup queries the workplace service again, mostly matching names case-insensitively. New
 * courses are read back by name after being added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EResults.CardDataManagement.Model;
using EResults.UtilityClasses;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;

namespace EResultsLite.Services.Data
{
	public class CoursesService : ICoursesService
	{
		private readonly IWorkplaceService _workplaceService;

		public CoursesService(IWorkplaceService workplaceService)
		{
			_workplaceService = workplaceService;
		}

		public IEnumerable<Course> GetCourses()
		{
			// The query is deferred, so each enumeration reads the workplace courses again. Codes
			// are joined with commas, e.g. controls 31, 45, 62 become "31,45,62".
			return _workplaceService.GetCourses().Select(course => new Course(course.Id)
			{
				Name = course.Name,

				Length = course.Length.ToString(),
				Codes = string.Join(",", course.Controls.Select(c => c.ControlCode)),
				Editable = course.Editable,
				Order = course.OrderNumber
			});
		}

		public Course CreateNewCourse()
		{
			var newCourseName = CreateNewCourseName();

			_workplaceService.AddNewCourse(new Common.Model.Course(Guid.NewGuid(), newCourseName, true));

			// Reads the course back by its generated name so the DTO is built from the stored
			// model.
			return new Course(GetCourse(newCourseName));
		}

		public Course CreateNewCourse(string newCourseName)
		{
			// The check is case-insensitive, so "sprint" is rejected when "Sprint" exists.
			if (GetCourse(newCourseName) != null)
			{
				throw new ArgumentException($"Course {newCourseName} already exists");
			}

			_workplaceService.AddNewCourse(new Common.Model.Course(Guid.NewGuid(), newCourseName, true));

			return new Course(GetCourse(newCourseName));
		}

		public Course CreateNewCourse(IEnumerable<Punch> punches)
		{
			var courseName = CreateNewCourseName();
			var controls = new List<Common.Model.Control>();

			int i = 1;
			// Skips codes for which IsZeroCode is true and stops at the first code "250". The
			// remaining punches are numbered in order from 1, e.g. 31, 45, 250, 60 gives controls
			// 1:31 and 2:45.
			foreach (var punch in punches)
			{
				if (punch.Code == "250")
				{
					break;
				}

				if (!punch.Code.IsZeroCode())
				{
					controls.Add(new Common.Model.Control(i, punch.Code, new List<string>() { punch.Code }));
					i++;
				}
			}

			_workplaceService.AddNewCourse(new Common.Model.Course(Guid.NewGuid(), courseName, 0, controls, 0));
			return new Course(GetCourse(courseName));
		}

		public void UpdateCourse(string courseName, Course updatedCourse)
		{
			var controls = new List<Common.Model.Control>();
			int i = 1;
			// Empty entries are dropped, so "31,,45," yields controls 1:31 and 2:45.
			foreach (var code in updatedCourse.Codes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				controls.Add(new Common.Model.Control(i, code, new List<string>() { code }));
				i++;
			}
			var course = new Common.Model.Course(updatedCourse.Id, updatedCourse.Name, updatedCourse.GetLength(), controls, updatedCourse.Order);
			_workplaceService.UpdateCourse(courseName, course);
		}

		public int GetCourseCompetitorCount(Course course)
		{
			// A non-editable course is found as the only non-editable course, not by name, and
			// Single throws if there is none or more than one. Editable courses match by exact,
			// case-sensitive name.
			if (!course.Editable)
			{
				return _workplaceService.GetCourses().Single(c => !c.Editable).Competitors.Count();
			}

			return _workplaceService.GetCourses().Single(c => c.Name == course.Name).Competitors.Count();
		}

		public int GetCourseResultCount(Course course)
		{
			if (!course.Editable)
			{
				return _workplaceService.GetCourses().Single(c => !c.Editable).Results.Count();
			}

			return _workplaceService.GetCourses().Single(c => c.Name == course.Name).Results.Count();
		}

		public void DeleteCourse(string courseName)
		{
			_workplaceService.DeleteCourse(courseName);
		}

		public bool CourseHasCompetitors(string courseName)
		{
			// Single throws when no course matches the name, whereas GetCourse returns null.
			return _workplaceService.GetCourses().Single(c => c.Name.Equals(courseName, StringComparison.InvariantCultureIgnoreCase)).Competitors.Any();
		}

		public bool CourseHasResults(string courseName)
		{
			return _workplaceService.GetCourses().Single(c => c.Name.Equals(courseName, StringComparison.InvariantCultureIgnoreCase)).Results.Any();
		}

		public Common.Model.Course GetCourse(string courseName)
		{
			return _workplaceService.GetCourses().SingleOrDefault(c => c.Name.Equals(courseName, StringComparison.InvariantCultureIgnoreCase));
		}

		private string CreateNewCourseName()
		{
			var allNames = _workplaceService.GetCourses().Select(c => c.Name).ToList();

			var newName = "";

			var allChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// Tries the resource prefix with the letters A to Z, then with 1, 2, 3 and so on,
			// comparing names case-insensitively, as GetCourse does. E.g. when A to Z and 1 are
			// all taken, the new name ends in 2.
			for (int i = 0; i < allChars.Length; i++)
			{
				char c = allChars[i];
				var tryName = $"{Properties.Resources.Course} {c}";
				if (!allNames.Contains(tryName, StringComparer.InvariantCultureIgnoreCase))
				{
					newName = tryName;
					break;
				}
			}

			if (string.IsNullOrWhiteSpace(newName))
			{
				var counter = 1;
				newName = $"{Properties.Resources.Course} {counter}";
				while (allNames.Contains(newName, StringComparer.InvariantCultureIgnoreCase))
				{
					counter++;
					newName = $"{Properties.Resources.Course} {counter}";
				}
			}

			return newName;
		}
	}
}

/*
 * Keeps an event's courses, each holding its competitors and results, in an immutable list that
 * every change replaces with a rebuilt copy under a shared lock. Each edit finds the affected
 * course, gets an updated course from it, and swaps that into the list. It then calls
 * SaveWorkspace and often UpdateCompetitorCounts, which only publish Prism events while auto save
 * is on; the listeners of those events do the actual work. Creating or opening an event file fills
 * the list and the competition through a serializer built for the file path, and records the path
 * only if that succeeds. A competitor without a result sits in a course's competitor list, and
 * recording their first result moves them into that course's results.
 */
using EResultsLite.Common.Logger;
using EResultsLite.Common.Model;
using EResultsLite.Events;
using EResultsLite.Serializers.WorkplaceSerializer;
using EResultsLite.Services.Interfaces;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.Immutable;
using System.Threading.Tasks;
using EResultsLite.PluginInterfaces;

namespace EResultsLite.Services.Workplace
{
    public class WorkplaceService : IWorkplaceService
    {
        private readonly ILogger _logger;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Static, so every instance of the service shares this one lock. Writes are serialised by
        /// it, while the getters read the fields without taking it.
        /// </summary>
        private static object _lockObject = new object();
        private Competition _competition;
        /// <summary>
        /// Replaced wholesale on each change. ImmutableList.Replace finds the old course by
        /// equality, so the instance passed to it must be the one currently in the list, or Replace
        /// throws. The list is null until a file is created or opened, and is set back to null when
        /// that fails.
        /// </summary>
        private ImmutableList<Course> _workplaceData;
        /// <summary>
        /// Set only after a successful create or open, so it is null before the first one and keeps
        /// the previous path after a failed one.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Gates both published events. With it off, edits still change the in-memory list, but
        /// nothing is signalled.
        /// </summary>
        private bool _autoSave = true;

        public WorkplaceService(IEventAggregator eventAggregator, ILogger logger)
        {
            _eventAggregator = eventAggregator;
            _logger = logger;
        }
        /// <summary>
        /// Get the current file path.  Will be empty string if no data is loaded
        /// </summary>
        /// <returns>File path as string</returns>
        public string GetCurrentFilePath()
        {
            return _filePath;
        }
        /// <summary>
        /// Get list of courses.  Will be empty list if no data is loaded
        /// </summary>
        /// <returns>Courses as sequence</returns>
        public IEnumerable<Course> GetCourses()
        {
            // Returns the live reference. Because the list is immutable, the caller holds a fixed
            // snapshot that later edits, which swap in new lists, never alter.
            return _workplaceData; 
        }
        /// <summary>
        /// Enable or disable auto save.
        /// </summary>
        /// <param name="enable">True for auto save enabled otherwise false</param>
        /// <param name="saveNow">If true, initiates an immediate save of data</param>
        public void EnableAutoSave(bool enable, bool saveNow)
        {
            // The flag is set before the optional save. EnableAutoSave(false, true) therefore
            // publishes nothing, while EnableAutoSave(true, true) sends the save and counts
            // signals at once.
            _autoSave = enable;
            if (saveNow)
            {
                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }
        /// <summary>
        /// Get competition loaded
        /// </summary>
        /// <returns>Competition data, empty object if nothing loaded</returns>
        public Competition GetCompetitionData()
        {
            return _competition;
        }
        /// <summary>
        /// Update the competition with new data
        /// </summary>
        /// <param name="competitionData">New competition data</param>
        public void UpdateCompetitionData(Competition competitionData)
        {
            lock (_lockObject)
            {
                // Only the save signal is sent, because the course list is not touched here.
                _competition = competitionData;
                SaveWorkspace();
            }
        }
        /// <summary>
        /// Get the data loaded
        /// </summary>
        /// <returns>Data, empty if none</returns>
        public ImmutableList<Course> GetData()
        {
            return _workplaceData;
        }
        /// <summary>
        /// Restore original data if changes have not been saved
        /// </summary>
        /// <param name="originalData">Data used to restore</param>
        public void RestoreData(ImmutableList<Course> originalData)
        {
            lock (_lockObject)
            {
                // Swaps the list back without publishing either event, so a restore on its own
                // triggers no save.
                _workplaceData = originalData;
            }
        }
        /// <summary>
        /// Add a competitor to the course data
        /// </summary>
        /// <param name="competitor">New competitor</param>
        /// <param name="course">Course to which to add competitor</param>
        public void AddCompetitorToCourse(Competitor competitor, string course)
        {
            lock (_lockObject)
            {
                // find the correct course that we need to modify
                var workingCourse = _workplaceData.Single(c => c.Name == course);

                // perform a course add competitor
                var updatedCourse = workingCourse.AddCompetitor(competitor);
                // The course was matched above by exact, case-sensitive name, unlike the
                // case-insensitive lookups in UpdateCourse and DeleteCourse. Single throws if no
                // course, or more than one, has that name.
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }

        /// <summary>
        /// Edit an existing competitor in the internal data set
        /// </summary>
        /// <param name="competitor">Existing competitor</param>
        public void UpdateCompetitor(Competitor competitor)
        {
            // The owning course is found by competitor id. Single throws if the id is in no
            // course's competitor list, for instance once a result has moved that competitor into
            // results.
            lock (_lockObject)
            {
                // find the correct course that we need to modify
                var workingCourse = _workplaceData.Single(c => c.Competitors.Any(p => p.Id == competitor.Id));

                // perform a course update
                var updatedCourse = workingCourse.UpdateCompetitor(competitor);
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                // Only the save signal is sent here; counts are not republished for an edit.
                SaveWorkspace();
            }
        }

        /// <summary>
        /// Delete an existing competitor in the internal data set
        /// </summary>
        /// <param name="competitorId">Competitor id</param>
        public void DeleteCompetitor(Guid competitorId)
        {
            // Only unfinished competitors can be found. A competitor who already has a result sits
            // in results rather than competitors, so the lookup below throws for them.
            lock (_lockObject)
            {               
                // find the correct course that we need to modify
                var workingCourse = _workplaceData.Single(c => c.Competitors.Any(p => p.Id == competitorId));

                // find the competitor that we need to remove
                var competitor = workingCourse.Competitors.Single(p => p.Id == competitorId);

                // perform a course remove competitor
                var updatedCourse = workingCourse.RemoveCompetitor(competitor);
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }

        /// <summary>
        /// Add a new course to the data
        /// </summary>
        /// <param name="course">New course data</param>
        public void AddNewCourse(Course course)
        {
            lock (_lockObject)
            {
                // find next order number
                var order = _workplaceData.Max(c => c.OrderNumber) + 1;

                _workplaceData = _workplaceData.Add(course.SetOrder(order));
                SaveWorkspace();
            }
        }
        /// <summary>
        /// Update course data
        /// </summary>
        /// <param name="courseName">Current course name</param>
        /// <param name="course">Updated course data</param>
        public void UpdateCourse(string courseName, Course course)
        {
            lock (_lockObject)
            {
                // The lookup uses the current name and ignores case, while the new name, length,
                // controls and order come from the given course. A rename is therefore done by
                // passing the old name here.
                var workingCourse = _workplaceData.Single(c => c.Name.Equals(courseName, StringComparison.InvariantCultureIgnoreCase));
                Course updatedCourse = workingCourse.UpdateCourseData(course.Name, course.Length, course.Controls, course.OrderNumber);
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                SaveWorkspace();
            }
        }

        /// <summary>
        /// Delete a course from data
        /// </summary>
        /// <param name="courseName">Name of the course to delete</param>
        public void DeleteCourse(string courseName)
        {
            lock (_lockObject)
            {
                var deleteCourse = _workplaceData.Single(c => c.Name.Equals(courseName, StringComparison.InvariantCultureIgnoreCase));
                // Removing the course takes its competitors and results out of the list with it.
                // Only the save signal is sent, not the counts signal.
                _workplaceData = _workplaceData.Remove(deleteCourse);
                SaveWorkspace();
            }
        }

        /// <summary>
        /// Move a competitor from one course to another
        /// </summary>
        /// <param name="competitorId">Competitor Identifier</param>
        /// <param name="course">Course to which to move the competitor</param>
        public void MoveCompetitorToCourse(Guid competitorId, Course course)
        {
            lock (_lockObject)
            {
                // find the "from" course
                var fromCourse = _workplaceData.SingleOrDefault(c => c.Competitors.Any(p => p.Id == competitorId));

                // if a course is not found, stop
                if (fromCourse == null)
                {
                    return;
                }
                Course toCourse;

                // find the "to" course
                if (course.Editable)
                {
                    toCourse = _workplaceData.Single(c => c.Name.Equals(course.Name, StringComparison.InvariantCultureIgnoreCase));
                }
                else
                {
                    toCourse = _workplaceData.Single(c => c.Editable == false);
                }


                // dont do anything if the to course and from course are the same
                if (fromCourse.Name.Equals(toCourse.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                var competitor = fromCourse.Competitors.Single(p => p.Id == competitorId);

                // perform a course move competitor
                var updatedFromCourse = fromCourse.RemoveCompetitor(competitor);
                // The competitor is removed from the source first. toCourse is still the original
                // instance in the list, because only fromCourse was replaced, so the second
                // Replace below finds it.
                _workplaceData = _workplaceData.Replace(fromCourse, updatedFromCourse);

                var updatedToCourse = toCourse.AddCompetitor(competitor);
                _workplaceData = _workplaceData.Replace(toCourse, updatedToCourse);

                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }
        /// <summary>
        /// Add a result for a particular competitor
        /// </summary>
        /// <param name="competitorId">Competitor Id</param>
        /// <param name="result">Result to add for the competitor</param>
        public void NewResult(Guid competitorId, Result result)
        {
            lock (_lockObject)
            {
                _logger.Info($"New result for {competitorId}");
                // A competitor without a result is in some course's competitor list. Null here
                // means they are expected to have a result already, and the Single lookups below
                // throw if they have neither.
                var competitor = _workplaceData.SelectMany(c => c.Competitors).SingleOrDefault(p => p.Id == competitorId);
                if (competitor == null)
                {
                    var workingResultPair = _workplaceData.SelectMany(c => c.Results).Single(r => r.Competitor.Id == competitorId);
                    var workingResultCourse = _workplaceData.Single(c => c.Results.Any(r => r.Competitor.Id == competitorId));

                    // Competitor already has a result, so replace it with the new one
                    var updatedResultCourse = workingResultCourse.RemoveResult(workingResultPair).AddResult(new CourseResult(workingResultPair.Competitor, result));
                    _workplaceData = _workplaceData.Replace(workingResultCourse, updatedResultCourse);
                    SaveWorkspace();
                }
                else
                {
                    var workingCourse = _workplaceData.Single(c => c.Competitors.Any(p => p.Id == competitorId));

                    var newCourseResult = new CourseResult(competitor, result);

                    // The result is added and the competitor is then removed from the same course.
                    // A first result thus moves the competitor from the unfinished list into that
                    // course's results.
                    var updatedCourse = workingCourse.AddResult(newCourseResult);

                    updatedCourse = updatedCourse.RemoveCompetitor(competitor);

                    _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                    SaveWorkspace();

                    // Published after the save signal and only for a first result. It carries the
                    // course as it is now held in the list, together with the new pair.
                    _eventAggregator.GetEvent<NewCourseResultEvent>().Publish(
                        new NewCourseResultEventData()
                        {
                            Competition = GetCompetitionData(),
                            Course = updatedCourse,
                            Result = newCourseResult
                        });

                }
                // Counts are signalled on both paths, because a first result changes how many
                // competitors are still unfinished.
                UpdateCompetitorCounts();
            }
        }

        /// <summary>
        /// Remove result from list of results in memory
        /// </summary>
        /// <param name="competitorId"></param>
        public void DeleteResult(Guid competitorId)
        {
            lock (_lockObject)
            {
                // find the correct course that we need to modify
                var workingResult = _workplaceData.SelectMany(c => c.Results).Single(r => r.Competitor.Id == competitorId);
                var workingCourse = _workplaceData.Single(c => c.Results.Any(r => r.Competitor.Id == competitorId));

                // perform a course remove result
                var updatedCourse = workingCourse.RemoveResult(workingResult);
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                SaveWorkspace();

                UpdateCompetitorCounts();
            }
        }
        /// <summary>
        /// Update the result in memory
        /// </summary>
        /// <param name="competitor">Competitor with results</param>
        public void UpdateResult(Competitor competitor)
        {
            lock (_lockObject)
            {
                // find the correct course that we need to modify
                var workingResult = _workplaceData.SelectMany(c => c.Results).Single(r => r.Competitor.Id == competitor.Id);
                var workingCourse = _workplaceData.Single(c => c.Results.Any(r => r.Competitor.Id == competitor.Id));

                // perform a course replace result
                var updatedCourse = workingCourse.RemoveResult(workingResult).AddResult(new CourseResult(competitor, workingResult.Result));
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }
        /// <summary>
        /// Update a result in memory
        /// </summary>
        /// <param name="competitorId">Competitor Id</param>
        /// <param name="updatedResult">Updated result data</param>
        public void UpdateResult(Guid competitorId, Result updatedResult)
        {
            lock (_lockObject)
            {
                // find the correct course that we need to modify
                var workingResult = _workplaceData.SelectMany(c => c.Results).Single(r => r.Competitor.Id == competitorId);
                var workingCourse = _workplaceData.Single(c => c.Results.Any(r => r.Competitor.Id == competitorId));

                // perform a course replace result
                var updatedCourse = workingCourse.RemoveResult(workingResult).AddResult(new CourseResult(workingResult.Competitor, updatedResult));
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);

                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }
        /// <summary>
        /// Update a result in memory with the whole course result
        /// </summary>
        /// <param name="result">Result to update</param>
        public void UpdateResult(CourseResult result)
        {
            lock (_lockObject)
            {
                var workingResult = _workplaceData.SelectMany(c => c.Results).Single(r => r.Competitor.Id == result.Competitor.Id);
                var workingCourse = _workplaceData.Single(c => c.Results.Any(r => r.Competitor.Id == result.Competitor.Id));

                // The whole pair is replaced. It is matched only by competitor id, so every other
                // field of the supplied competitor takes effect.
                var updatedCourse = workingCourse.RemoveResult(workingResult).AddResult(result);
                _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);

                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }

        public void MoveResultToCourse(Guid competitorId, string courseName)
        {
            lock (_lockObject)
            {
                // find the "from" course
                var fromCourse = _workplaceData.Single(c => c.Results.Any(p => p.Competitor.Id == competitorId));

                // find the "to" course
                var toCourse = _workplaceData.Single(c => c.Name.Equals(courseName, StringComparison.InvariantCultureIgnoreCase));

                // dont do anything if the to course and from course are the same
                if (fromCourse.Name.Equals(toCourse.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                var result = fromCourse.Results.Single(p => p.Competitor.Id == competitorId);

                // perform a course move result
                var updatedFromCourse = fromCourse.RemoveResult(result);
                _workplaceData = _workplaceData.Replace(fromCourse, updatedFromCourse);

                // The same CourseResult object is added to the target, so the competitor and
                // result move unchanged.
                var updatedToCourse = toCourse.AddResult(result);
                _workplaceData = _workplaceData.Replace(toCourse, updatedToCourse);

                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }
        /// <summary>
        /// Batch operation to bulk delete data from workspace
        /// </summary>
        /// <param name="competitors">List of competitors to delete</param>
        public void BatchDelete(List<Competitor> competitors)
        {
            // An empty list returns before the lock is taken, so no events are published.
            if (!competitors.Any())
            {
                return;
            }
            lock (_lockObject)
            {
                // If any competitor is not found exactly once, Single throws partway through the
                // loop. Earlier removals are then already in _workplaceData, but no save or counts
                // event is sent.
                foreach(Competitor deleteCompetitor in competitors)
                {
                    // find the correct course that we need to modify
                    var workingCourse = _workplaceData.Single(c => c.Competitors.Any(p => p.Id == deleteCompetitor.Id));

                    // find the competitor that we need to remove
                    var competitor = workingCourse.Competitors.Single(p => p.Id == deleteCompetitor.Id);

                    var updatedCourse = workingCourse.RemoveCompetitor(competitor);
                    _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                }

                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }

        /// <summary>
        /// Applies all updates first and then all adds, signalling once at the end. Each tuple's
        /// string names a target course: blank means stay in place for an update, or use the
        /// non-editable course for an add.
        /// </summary>
        public void BatchUpsert(List<(Competitor,string)> add, List<(Competitor, string)> update)
        {
            lock (_lockObject)
            {
                foreach(var data in update)
                {
                    // find the correct course that we need to modify
                    var workingCourse = _workplaceData.Single(c => c.Competitors.Any(p => p.Id == data.Item1.Id));

                    // perform a course update
                    if ( data.Item1.Updated > workingCourse.Competitors.Single(c=>c.Id==data.Item1.Id).Updated)
                    { 
                        var updatedCourse = workingCourse.UpdateCompetitor(data.Item1);
                        _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);

                        if (!String.IsNullOrWhiteSpace(data.Item2))
                        {
                            // Looked up after the update's Replace, matching the name while
                            // ignoring case. Single throws if no course has that name.
                            var updateTo = _workplaceData.Single(c => c.Name.Equals(data.Item2, StringComparison.InvariantCultureIgnoreCase));

                            // does the update need to move course?
                            if ( !workingCourse.Name.Equals(updateTo.Name,StringComparison.InvariantCultureIgnoreCase))
                            {
                                // move competitor
                                var competitor = updatedCourse.Competitors.Single(p => p.Id == data.Item1.Id);

                                // perform a course remove competitor
                                var movedCourse = updatedCourse.RemoveCompetitor(competitor);
                                // The Replace must target updatedCourse, because workingCourse is
                                // no longer in the list after the earlier Replace.
                                _workplaceData = _workplaceData.Replace(updatedCourse, movedCourse);

                                var finalCourse = updateTo.AddCompetitor(competitor);
                                _workplaceData = _workplaceData.Replace(updateTo, finalCourse);
                            }
                        }
                    }
                }

                // Add any new competitor using supplied course or no course
                foreach(var data in add)
                {
                    var competitor=data.Item1;
                    var courseName=data.Item2;

                    Course workingCourse;
                    if (String.IsNullOrWhiteSpace(courseName))
                    {
                        workingCourse = _workplaceData.Single(c => c.Editable == false);
                    }
                    else
                    {
                        // This is an exact, case-sensitive name match, unlike the case-insensitive
                        // lookup in the update loop.
                        workingCourse = _workplaceData.Single(c => c.Name==courseName);
                    }

                    var updatedCourse = workingCourse.AddCompetitor(competitor);
                    _workplaceData = _workplaceData.Replace(workingCourse, updatedCourse);
                }

                SaveWorkspace();
                UpdateCompetitorCounts();
            }
        }
        /// <summary>
        /// Create new workplace
        /// </summary>
        /// <param name="filePath">File path for new workplace</param>
        /// <param name="competitionData">Competion data for new workplace</param>
        /// <returns>Indictor of success</returns>
        public async Task<bool> NewCompetitionAsync(string filePath, Competition competitionData)
        {
            _logger.Info("Creating competition " + filePath);
            var success = true;
            try
            {
                lock (_lockObject)
                {
                    // The fresh list holds only one non-editable "(nocourse)" course, which later
                    // serves as the holding place for competitors given no course.
                    _workplaceData = ImmutableList<Course>.Empty.Add(new Course(Guid.NewGuid(), "(nocourse)", false));
                    _competition = competitionData;

                    // A competition without an id gets a new Guid. The given competition object
                    // itself is kept as _competition.
                    if (_competition.CompetitionId == null)
                    {
                        _competition.CompetitionId = Guid.NewGuid();
                    }
                }
                // The await sits outside the lock, because C# forbids await inside a lock
                // statement. The file is written directly through the serializer, not through the
                // save event, so this write happens even with auto save off.
                await WorkplaceSerializerFactory.Create(filePath, _logger).SaveWorkplaceAsync(_workplaceData.ToList(), competitionData);
                _filePath = filePath;
            }
            catch (Exception ex)
            {
                // On failure the list is cleared, while _competition keeps what was assigned and
                // _filePath keeps its old value.
                _workplaceData = null;
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Open existing Workplace file and de-serialize
        /// </summary>
        /// <param name="filePath">Path to Workplace file</param>
        /// <returns>Indicator of success</returns>
        public async Task<bool> OpenCompetitionAsync(string filePath)
        {
            _logger.Info("Open competition " + filePath);
            bool success = true;
            try
            {
                // The file is loaded before the lock is taken, because the load is awaited and
                // await cannot appear inside a lock.
                var (competition,courses) = await WorkplaceSerializerFactory.Create(filePath, _logger).LoadWorkplaceAsync();
                lock (_lockObject)
                {
                    _competition = competition;
                    _workplaceData = ImmutableList<Course>.Empty.AddRange(courses);

                    // A loaded competition without an id gets one, and the save signal lets
                    // listeners write it out if auto save is on.
                    if (_competition.CompetitionId == null)
                    {
                        _competition.CompetitionId = Guid.NewGuid();
                        SaveWorkspace();
                    }
                }
                _filePath = filePath;
            }
            catch (Exception ex)
            {
                // If the failure came after the assignments, _competition may already hold the
                // loaded competition while the list is null.
                _workplaceData = null;
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
                success = false;
            }

            return success;
        }
        /// <summary>
        /// Save workplace to disk.  This is called from a lot of places, but only saves if auto-save
        /// is enabled.
        /// </summary>
        private void SaveWorkspace()
        {
            _logger.Info("Save workspace requested");

            // Nothing is written here. The method publishes CompetitionDataUpdatedEvent with an
            // empty string payload, and listeners handle saving.
            if (_autoSave)
            {
                _eventAggregator.GetEvent<CompetitionDataUpdatedEvent>().Publish(string.Empty);
            }
        }

        /// <summary>
        /// Sends event to indicate that competitor counts have changed
        /// </summary>
        private void UpdateCompetitorCounts()
        {
            // Gated by the same flag as SaveWorkspace, so turning auto save off also silences
            // count updates.
            if (_autoSave)
            {
                _eventAggregator.GetEvent<CompetitorCountsChangedEvent>().Publish(string.Empty);
            }
        }
    }
}

/*
 * Reads course definitions from an IOF XML file and stores them through the courses service inside
 * one transaction. ImportAsync first parses every course element into memory, handling namespaced
 * or plain documents and varied layouts, then creates or updates each course by name. When a
 * finish control number is given, it is moved to the end of each new course's control list. A
 * failure on a single course is logged and skipped, while a load failure or a file with no courses
 * rolls the whole transaction back and returns false.
 */
using EResultsLite.Common.Logger;
using EResultsLite.DTO;
using EResultsLite.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

namespace EResultsLite.Import
{
    public class IofCoursesImporter
    {
        private readonly ICoursesService _coursesService;
        private readonly ITransactionService _transactionService;
        private readonly ILogger _logger;

        public IofCoursesImporter(ICoursesService coursesService,
                                  ITransactionService transactionService,
                                  ILogger logger)
        {
            _coursesService = coursesService;
            _transactionService = transactionService;
            _logger = logger;
        }

        public async Task<bool> ImportAsync(string filePath, int? finishLineControl)
        {
            // Every exit path either commits or rolls back inside this scope, so course changes
            // land together or not at all.
            using (_transactionService.BeginTransaction())
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities are not fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(filePath);

                    // Determine namespace
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    string defaultNs = doc.DocumentElement?.NamespaceURI;
                    if (!string.IsNullOrWhiteSpace(defaultNs))
                    {
                        // XPath has no default namespace, so the document element's namespace is
                        // bound to the iof prefix; without this, //Course matches nothing in a
                        // namespaced file.
                        nsmgr.AddNamespace("iof", defaultNs);
                    }

                    // Collect course nodes (try namespace then fallback)
                    XmlNodeList courseNodes;
                    if (!string.IsNullOrWhiteSpace(defaultNs))
                        courseNodes = doc.SelectNodes("//iof:Course", nsmgr);
                    else
                        courseNodes = doc.SelectNodes("//Course");

                    if (courseNodes == null || courseNodes.Count == 0)
                    {
                        // Try RaceCourseData path explicitly
                        if (!string.IsNullOrWhiteSpace(defaultNs))
                            courseNodes = doc.SelectNodes("//iof:RaceCourseData//iof:Course", nsmgr);
                        else
                            courseNodes = doc.SelectNodes("//RaceCourseData//Course");
                    }

                    if (courseNodes == null || courseNodes.Count == 0)
                    {
                        _logger.Info("No Course nodes found in IOF file.");
                        _transactionService.Rollback();
                        return false;
                    }

                    // Parse into memory first
                    List<(string Name, double LengthKm, List<string> Controls)> courses =
                        new List<(string, double, List<string>)>();

                    foreach (XmlNode courseNode in courseNodes)
                    {
                        try
                        {
                            // Lookups inside a course use local-name() so they work with or
                            // without a namespace. The first descendant named Name is taken, and a
                            // course without a usable name is skipped.
                            XmlNode nameNode = courseNode.SelectSingleNode(".//*[local-name()='Name']");
                            if (nameNode == null) continue;
                            string name = nameNode.InnerText.Trim();
                            if (string.IsNullOrWhiteSpace(name)) continue;

                            double lengthKm = 0.0;
                            XmlNode lengthNode = courseNode.SelectSingleNode(".//*[local-name()='Length']");
                            if (lengthNode != null && !string.IsNullOrWhiteSpace(lengthNode.InnerText))
                            {
                                string raw = lengthNode.InnerText.Trim();
                                // Lengths are read as meters and stored in kilometres: "4500"
                                // gives 4.5, "4500.5" gives 4.5005, and an unparsable value leaves
                                // 0.
                                if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int meters))
                                {
                                    lengthKm = meters / 1000.0;
                                }
                                else if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out double dmeters))
                                {
                                    lengthKm = dmeters / 1000.0;
                                }
                            }

                            List<string> controls = new List<string>();

                            // Prefer CourseControl nodes (excluding Start/Finish)
                            XmlNodeList cControlNodes = courseNode.SelectNodes(".//*[local-name()='CourseControl']");
                            if (cControlNodes != null)
                            {
                                foreach (XmlNode cc in cControlNodes)
                                {
                                    // The control type may be an attribute or a child element. A
                                    // control with no type is kept, and only Start and Finish, in
                                    // any letter case, are left out.
                                    string ccType = cc.Attributes?["type"]?.Value ??
                                                    cc.SelectSingleNode(".//*[local-name()='type']")?.InnerText;
                                    ccType = ccType?.Trim();
                                    if (string.IsNullOrWhiteSpace(ccType) ||
                                        (!string.Equals(ccType, "Start", StringComparison.InvariantCultureIgnoreCase) &&
                                         !string.Equals(ccType, "Finish", StringComparison.InvariantCultureIgnoreCase)))
                                    {
                                        // The code is the text of the first Control descendant;
                                        // blank codes are dropped.
                                        XmlNode codeNode = cc.SelectSingleNode(".//*[local-name()='Control']");
                                        if (codeNode != null)
                                        {
                                            string code = codeNode.InnerText.Trim();
                                            if (!string.IsNullOrWhiteSpace(code))
                                            {
                                                controls.Add(code);
                                            }
                                        }
                                    }
                                }
                            }

                            // Fallback: direct Control nodes if none found
                            if (!controls.Any())
                            {
                                // Only when no CourseControl yields a code are all Control
                                // elements read directly, in document order.
                                XmlNodeList directControlNodes =
                                    courseNode.SelectNodes(".//*[local-name()='Control']");
                                if (directControlNodes != null)
                                {
                                    foreach (XmlNode cn in directControlNodes)
                                    {
                                        string val = cn.InnerText?.Trim();
                                        if (!string.IsNullOrWhiteSpace(val))
                                            controls.Add(val);
                                    }
                                }
                            }

                            courses.Add((name, lengthKm, controls));
                        }
                        catch (Exception ex)
                        {
                            // A faulty course is logged and left out, and parsing continues with
                            // the rest.
                            _logger.Error(MethodBase.GetCurrentMethod(), ex);
                        }
                    }

                    foreach (var c in courses)
                    {
                        try
                        {
                            var existingCourse = _coursesService.GetCourse(c.Name);

                            // An existing course is copied rather than edited in place, and the
                            // copy is what UpdateCourse receives.
                            Course newCourse = existingCourse == null
                                ? _coursesService.CreateNewCourse(c.Name)
                                : new Course(existingCourse);

                            // The length is written with the invariant culture, so 4.5 is stored
                            // as "4.5" whatever the system locale.
                            newCourse.Length = c.LengthKm.ToString(CultureInfo.InvariantCulture);
                            var controls = new List<string>(c.Controls ?? new List<string>());

                            // The finish control is removed wherever it appears and appended once,
                            // so with finish 100 the list 31,100,32 becomes 31,32,100, and a
                            // course without it gains it at the end.
                            if (finishLineControl is int finishControl)
                            {
                                var finishStr = finishControl.ToString(CultureInfo.InvariantCulture);
                                controls.RemoveAll(x => string.Equals(x, finishStr, StringComparison.InvariantCulture));
                                controls.Add(finishStr);
                            }

                            // A course that already has controls keeps its own codes, so the
                            // file's controls and the finish placement apply only to courses that
                            // are new or empty.
                            if (existingCourse != null && existingCourse.Controls.Any())
                                newCourse.Codes = string.Join(",", existingCourse.Controls.Select(cc => cc.ControlCode));
                            else
                                newCourse.Codes = string.Join(",", controls);

                            _coursesService.UpdateCourse(c.Name, newCourse);
                        }
                        catch (Exception ex)
                        {
                            // A failure storing one course is logged without stopping the others,
                            // and the transaction is still committed below.
                            _logger.Error(MethodBase.GetCurrentMethod(), ex);
                        }
                    }

                    _transactionService.Commit();
                    // This is the method's only await, so everything before it runs synchronously
                    // on the caller's thread.
                    await Task.Delay(1);
                    return true;
                }
                catch (Exception ex)
                {
                    // Errors outside the per-course handlers, such as an unreadable or malformed
                    // file, undo everything and report false.
                    _logger.Error(MethodBase.GetCurrentMethod(), ex);
                    _transactionService.Rollback();
                    return false;
                }
            }
        }
    }
}

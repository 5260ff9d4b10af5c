/*
 * Loads and saves the workplace: the competition data with its course list. Saving has
 * asynchronous and synchronous forms, and a backup of the current file can be made with its file
 * name read back. None of the methods takes a file path.
 */
using EResultsLite.Common.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace EResultsLite.Serializers.WorkplaceSerializer;
public interface IWorkplaceSerializer
{
    /// <exception cref="System.Security.SecurityException"/>
    /// <exception cref="System.UnauthorizedAccessException"></exception>
    /// <exception cref="System.Xml.XmlException"/>
    /// <exception cref="System.Xml.Schema.XmlSchemaException"/>
    /// <exception cref="System.InvalidCastException"/>
    /// <exception cref="System.IO.IOException"/>
    /// <exception cref="System.InvalidOperationException"/>
    Task<(Competition, List<Course>)> LoadWorkplaceAsync();

    /// <exception cref="System.Security.SecurityException"/>
    /// <exception cref="System.UnauthorizedAccessException"></exception>
    /// <exception cref="System.Xml.XmlException"/>
    /// <exception cref="System.Xml.Schema.XmlSchemaException"/>
    /// <exception cref="System.InvalidCastException"/>
    /// <exception cref="System.IO.IOException"/>
    /// <exception cref="System.InvalidOperationException"/>
    Task SaveWorkplaceAsync(List<Course> workplaceData, Competition competitionData);

    /// <summary>
    /// Synchronous counterpart of SaveWorkplaceAsync with the same arguments.
    /// </summary>
    void SaveWorkplace(List<Course> workplaceData, Competition competitionData);
    /// <summary>
    /// Takes no path and returns nothing; GetBackupFileName gives the backup's name.
    /// </summary>
    void BackupCurrentFile();
    string GetBackupFileName();
}

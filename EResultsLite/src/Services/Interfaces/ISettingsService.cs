/*
 * Read-write application settings that extend IReadonlySettingsService with getters and setters
 * for theme, print trigger, language, printer, tab selection and saving to the register.
 */
using EResultsLite.Common;
using EResults.UtilityClasses;
using System.Collections.Generic;

namespace EResultsLite.Services.Interfaces;
public interface ISettingsService : IReadonlySettingsService
{
    IEnumerable<string> GetThemes();
    string GetCurrentTheme();
    void SaveCurrentTheme(string theme);
    /// <summary>
    /// Sets the PrintTrigger value that GetPrintTrigger reads.
    /// </summary>
    void SetPrintTrigger(Services.SettingsService.PrintTrigger trigger);
    Services.SettingsService.PrintTrigger GetPrintTrigger();
    string GetApplicationLanguage();
    void SetApplicationLanguage(string language);
    void SavePrinter(string printerName);
    string GetPrinterName();
    bool GetAutomaticTabSelection();
    void SaveAutomaticTabSelection(bool value);
    /// <summary>
    /// The update interval has only a getter here, and the auto-send flag only a setter.
    /// </summary>
    int GetSuunnistajanPalveluUpdateInterval();
    void SaveAutoSendRastilippuResults(bool send);
    /// <summary>
    /// Two register flags follow, each with a save and get pair: saving persons automatically and
    /// saving loan cards.
    /// </summary>
    void SaveAutomaticallyToRegister(bool saveAutomaticallyToRegister);
    bool GetSaveAutomaticallyToRegister();
    void SaveLoanCardsToRegister(bool saveLoanCardsToRegister);
    bool GetSaveLoanCardsToRegister();
}

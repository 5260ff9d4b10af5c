/*
 * Shows info, yes/no and text dialogs and reports answers through callbacks; one YesNoConfirm
 * overload passes a nullable bool.
 */
using System;

namespace EResultsLite.Services.Interfaces;
public interface IQueryDialogService
{
    void Info(string message);
    void YesNoConfirm(string message, Action yesCallback);
    void YesNoConfirm(string message, Action<bool?> resultCallback);
    void TextQuery(string query, Action<string> resultCallback);
}

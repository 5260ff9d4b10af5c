/*
 * Stand-in for the label printer's COM type library (the printer device's own SDK, not to be had
 * here): only the members that the receipt printer plug-in calls. The program creates the
 * document through its COM class id, which fails where the component is not registered.
 */
namespace Ax.bpac
{
    public interface IObject
    {
        string Text { get; set; }
    }

    public interface Document
    {
        int ErrorCode { get; }

        bool Open(string filePath);

        IObject GetObject(string name);

        bool StartPrint(string documentName, PrintOptionConstants option);

        bool PrintOut(int copyCount, PrintOptionConstants option);

        bool EndPrint();

        bool Close();
    }
}

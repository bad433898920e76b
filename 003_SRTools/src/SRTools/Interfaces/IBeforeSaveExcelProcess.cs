/*
 * Declares a one-method contract that hands a ClosedXML worksheet to an implementer.
 */
using ClosedXML.Excel;

namespace SRTools.Interfaces
{
    public interface IBeforeSaveExcelProcess
    {
        void Run(IXLWorksheet ws);
    }
}

using System.Collections.Generic;
using DordeRo.ToolInterface;

namespace DordeRo.MultiExport;

/// <summary>
/// Export contract: writes a sequence of CycleData to a path, with a filter string and format name.
/// </summary>
public interface IMultiCycleExporter {
    void Export(string path, IEnumerable<CycleData> data);

    string GetFilter();
    
    string GetFormatName();
}

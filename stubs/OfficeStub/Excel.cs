// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel), which neither runs nor is
// served here: the members that the add-in calls, and the camelCase add methods that a host
// uses to open a workbook. Pivot fields really move between axes, connections are really
// deleted and refreshed, and SaveAs writes the cells and connections left to a text file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPivotFieldOrientation
    {
        xlHidden = 0,
        xlRowField = 1,
        xlColumnField = 2
    }

    public enum XlFileFormat
    {
        xlExcel8 = 56
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        public Workbook ActiveWorkbook { get; set; }
        public Range ActiveCell { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public CommandBars CommandBars { get; } = new CommandBars();
        public Sheets Sheets => ActiveWorkbook.Sheets;

        public Application()
        {
            // Excel's built-in commands: 1952 refreshes every connection of the active workbook,
            // 459 the connection behind the pivot table at the active cell.
            CommandBars.commands[1952] = () => ActiveWorkbook.Connections.items.ForEach(connection => connection.Refresh());
            CommandBars.commands[459] = () => ActiveCell.PivotTable.connection.Refresh();
        }
    }

    public class Workbook
    {
        public Sheets Sheets { get; } = new Sheets();
        public Connections Connections { get; } = new Connections();

        public Worksheet addSheet(string name)
        {
            Worksheet sheet = new Worksheet(name);
            Sheets.items.Add(sheet);
            return sheet;
        }

        /// <summary>
        /// Only Filename and FileFormat are used here, and the file is plain text lines; Excel's
        /// SaveAs writes a real workbook in the given format and honours the other arguments.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local)
        {
            List<string> lines = new List<string> { "format " + FileFormat };
            foreach (Worksheet sheet in Sheets.items)
            {
                lines.AddRange(sheet.cells.Select(cell => sheet.Name + "!" + cell.Key + "=" + cell.Value));
            }
            lines.AddRange(Connections.items.Select(connection => "connexion " + connection.Name));
            File.WriteAllLines((string)Filename, lines);
        }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> items = new List<Worksheet>();

        public object this[object Index]
        {
            get
            {
                // Only a sheet name is accepted here, matched without case; Excel's Sheets also
                // takes a 1-based number, which this cast rejects with an InvalidCastException.
                Worksheet sheet = items.Find(searched => searched.Name.Equals((string)Index, StringComparison.OrdinalIgnoreCase));
                if (sheet == null)
                {
                    throw new COMException("Index hors plage : " + Index);
                }
                return sheet;
            }
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<string, object> cells = new Dictionary<string, object>();
        internal readonly Dictionary<string, PivotTable> pivotCells = new Dictionary<string, PivotTable>();

        public string Name { get; set; }
        public Range Range => new Range(this, null);

        public Worksheet(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Places the pivot table on the given cells.
        /// </summary>
        public void addPivotTable(PivotTable table, params string[] addresses)
        {
            foreach (string address in addresses)
            {
                pivotCells[address] = table;
            }
        }
    }

    public class Range
    {
        private readonly Worksheet sheet;
        private readonly string address;

        internal Range(Worksheet sheet, string address)
        {
            this.sheet = sheet;
            this.address = address;
        }

        public Range this[object Cell1] => new Range(sheet, ((string)Cell1).ToUpperInvariant());

        public object Value2
        {
            get
            {
                object value;
                sheet.cells.TryGetValue(address, out value);
                return value;
            }
            set { sheet.cells[address] = value; }
        }

        public PivotTable PivotTable
        {
            get
            {
                PivotTable table;
                if (!sheet.pivotCells.TryGetValue(address, out table))
                {
                    throw new COMException("Impossible de lire la propriété PivotTable de la classe Range");
                }
                return table;
            }
        }
    }

    public class Connections
    {
        internal readonly List<WorkbookConnection> items = new List<WorkbookConnection>();

        public int Count => items.Count;

        /// <summary>
        /// Only a 1-based number works here, whereas Excel's Connections.Item also accepts a
        /// connection's name.
        /// </summary>
        public WorkbookConnection Item(object Index) => items[Convert.ToInt32(Index) - 1];

        public WorkbookConnection add(string name)
        {
            WorkbookConnection connection = new WorkbookConnection(this, name);
            items.Add(connection);
            return connection;
        }
    }

    public class WorkbookConnection
    {
        private readonly Connections owner;

        public string Name { get; }
        public bool Refreshed { get; private set; }

        internal WorkbookConnection(Connections owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public void Refresh()
        {
            // Refreshed is a flag kept by this stub alone; Excel's Refresh fetches the data again
            // from the source.
            Refreshed = true;
        }

        public void Delete()
        {
            owner.items.Remove(this);
        }
    }

    public class PivotTable
    {
        internal readonly WorkbookConnection connection;
        private readonly List<PivotField> rows = new List<PivotField>();
        private readonly List<PivotField> columns = new List<PivotField>();

        public CubeFields CubeFields { get; } = new CubeFields();
        public PivotField DataPivotField { get; set; }

        public PivotTable(WorkbookConnection connection)
        {
            this.connection = connection;
        }

        public PivotField addField(string name, XlPivotFieldOrientation orientation)
        {
            PivotField field = new PivotField(this, name);
            CubeFields.items.Add(field.CubeField);
            field.Orientation = orientation;
            return field;
        }

        /// <summary>
        /// Index is ignored and the whole axis is returned, whereas in Excel an index returns that
        /// one field.
        /// </summary>
        public object RowFields(object Index) => new PivotFields(rows);

        public object ColumnFields(object Index) => new PivotFields(columns);

        internal List<PivotField> axis(XlPivotFieldOrientation orientation)
        {
            return orientation == XlPivotFieldOrientation.xlRowField ? rows : orientation == XlPivotFieldOrientation.xlColumnField ? columns : null;
        }
    }

    public class PivotFields
    {
        private readonly List<PivotField> items;

        internal PivotFields(List<PivotField> items)
        {
            this.items = new List<PivotField>(items);
        }

        public int Count => items.Count;

        public object Item(object Index) => items[Convert.ToInt32(Index) - 1];
    }

    public class PivotField
    {
        internal readonly PivotTable table;

        public string Caption { get; }
        public CubeField CubeField { get; }

        internal PivotField(PivotTable table, string caption)
        {
            this.table = table;
            Caption = caption;
            CubeField = new CubeField(this);
        }

        public XlPivotFieldOrientation Orientation
        {
            get { return CubeField.Orientation; }
            set { CubeField.Orientation = value; }
        }

        /// <summary>
        /// The 1-based place on its axis; setting it moves the field and is refused outside 1..count.
        /// </summary>
        public int Position
        {
            get { return table.axis(Orientation).IndexOf(this) + 1; }
            set
            {
                List<PivotField> axis = table.axis(Orientation);
                if (value < 1 || value > axis.Count)
                {
                    throw new COMException("Impossible de définir la propriété Position de la classe PivotField");
                }
                axis.Remove(this);
                axis.Insert(value - 1, this);
            }
        }
    }

    public class CubeFields
    {
        internal readonly List<CubeField> items = new List<CubeField>();

        public int Count => items.Count;

        public CubeField this[object Index] => items[Convert.ToInt32(Index) - 1];
    }

    public class CubeField
    {
        private readonly PivotField field;
        private XlPivotFieldOrientation orientation;

        internal CubeField(PivotField field)
        {
            this.field = field;
        }

        public string Name => field.Caption;

        /// <summary>
        /// Setting it moves the field to the end of that axis.
        /// </summary>
        public XlPivotFieldOrientation Orientation
        {
            get { return orientation; }
            set
            {
                field.table.axis(orientation)?.Remove(field);
                orientation = value;
                field.table.axis(value)?.Add(field);
            }
        }
    }
}

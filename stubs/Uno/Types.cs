// Stand-in for the UNO CLI types (uno.Any, unoidl.com.sun.star.*) that OOCalcWorkbook/OOCalcWorksheet call.
using System;

namespace uno
{
    /// <summary>
    /// A class here, so an Any variable can be null, unlike the CLI-UNO bridge's uno.Any, which is
    /// a struct.
    /// </summary>
    public class Any
    {
        public Any(object value) { Value = value; }
        public object Value { get; }
    }
}

namespace unoidl.com.sun.star.uno
{
    public interface XComponentContext { object getServiceManager(); }
}

namespace unoidl.com.sun.star.lang
{
    public interface XMultiServiceFactory { object createInstance(string serviceName); }
}

namespace unoidl.com.sun.star.beans
{
    /// <summary>
    /// Only Name and Value here; the UNO PropertyValue also has Handle and State.
    /// </summary>
    public class PropertyValue
    {
        public string Name;
        public global::uno.Any Value;
    }

    public interface XPropertySet { void setPropertyValue(string name, global::uno.Any value); }
}

namespace unoidl.com.sun.star.container
{
    public interface XNameAccess
    {
        string[] getElementNames();
        global::uno.Any getByName(string name);
    }

    public class NoSuchElementException : Exception
    {
        public NoSuchElementException(string message) : base(message) { }
    }
}

namespace unoidl.com.sun.star.awt
{
    public interface XWindow { void setVisible(bool visible); }
    public interface XTopWindow2 { bool IsMaximized { get; set; } }
}

namespace unoidl.com.sun.star.frame
{
    public interface XComponentLoader { object loadComponentFromURL(string url, string targetFrame, int searchFlags, beans.PropertyValue[] args); }
    public interface XModel { XController getCurrentController(); }
    public interface XController { XFrame getFrame(); }
    public interface XFrame { awt.XWindow getContainerWindow(); }
}

namespace unoidl.com.sun.star.table
{
    public interface XCellRange { XCell getCellByPosition(int column, int row); }

    public interface XCell
    {
        string getFormula();
        void setFormula(string formula);
        double getValue();
        void setValue(double value);
    }
}

namespace unoidl.com.sun.star.sheet
{
    public interface XSpreadsheetDocument { container.XNameAccess getSheets(); }
    public interface XSpreadsheet : table.XCellRange { }
}

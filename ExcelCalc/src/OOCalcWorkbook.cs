/*
 * Implements the workbook abstraction over a Calc spreadsheet document through the UNO API. Both
 * public OpenFile overloads build an array of load properties (Hidden, plus Password in one
 * overload) and pass it to the private OpenFile. That method bootstraps a UNO context, keeps its
 * service manager, and loads the file through the Desktop service into mxDocument. Every other
 * member reads mxDocument, so OpenFile must run first. Worksheets are returned as OOCalcWorksheet
 * wrappers around the UNO sheet object.
 */
using System;
using System.Collections.Generic;
using uno;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.table;
using unoidl.com.sun.star.uno;

namespace ExcelCalc
{
    public class OOCalcWorkbook : IWorkbook, IDisposable
    {

        const string msDataSheetName = "Data";
        // our uno context
        private XComponentContext m_xContext;
        // our service manager factory
        private XMultiServiceFactory mxMSFactory;
        // our workbook document
        private XSpreadsheetDocument mxDocument;

        public OOCalcWorkbook()
        {
        }

        /// <summary>
        /// Copies the sheet names into a new list, so the caller gets a snapshot of the names at
        /// the time of the call.
        /// </summary>
        public IEnumerable<string> GetAllWorksheetNames()
        {
            var sheets = mxDocument.getSheets();
            // XSpreadsheets

            // Names come back in the document's sheet order.
            string[] array = ((XNameAccess)sheets).getElementNames();

            List<string> names = new List<string>();
            foreach (string s in array)
            {
                names.Add(s);
            }

            return names;
        }

        public IWorksheet GetWorksheet(string name)
        {
            // The sheet collection is looked up by name, and the Any it returns is unwrapped
            // through Value and cast to XSpreadsheet before it is wrapped.
            return new OOCalcWorksheet(
                (XSpreadsheet)((XNameAccess)mxDocument.getSheets()).getByName(name).Value
            );
        }

        public void OpenFile(System.IO.FileInfo file, bool showFile)
        {
            var apv = new PropertyValue();
            apv.Name = "Hidden";
            // Hidden is the inverse of showFile. With showFile false the document loads with no
            // visible window; with true it loads visible and is then maximised below.
            apv.Value = new Any(!showFile);
            OpenFile(file, new PropertyValue[] { apv });
            if (showFile)
            {
                this.ShowAndMaximiseWorkbook();
            }
        }

        public void OpenFile(System.IO.FileInfo file, bool showFile, string password)
        {
            // The password is passed as a load property next to Hidden, so it is supplied while
            // the document is being loaded.
            var apvPassword = new PropertyValue();
            apvPassword.Name = "Password";
            apvPassword.Value = new Any(password);
            var apvHide = new PropertyValue();
            apvHide.Name = "Hidden";
            apvHide.Value = new Any(!showFile);
            OpenFile(file, new PropertyValue[] { apvPassword, apvHide });
            if (showFile)
            {
                this.ShowAndMaximiseWorkbook();
            }
        }

        /// <summary>
        /// Each call bootstraps a new UNO context and replaces both mxMSFactory and mxDocument, so
        /// after a second open this object refers only to the newer document.
        /// </summary>
        private void OpenFile(System.IO.FileInfo file, PropertyValue[] properties)
        {
            // connect, get our initial factory
            this.mxMSFactory = connect(new string[0]);
            // initialize our document
            this.mxDocument = initDocument(file, properties);
        }

        public void ShowAndMaximiseWorkbook()
        {
            // Walks from the model through its controller and frame to the container window. This
            // needs a loaded document; before OpenFile, mxDocument is null and the call throws.
            XWindow window = ((XModel)this.mxDocument).getCurrentController().getFrame().getContainerWindow();
            window.setVisible(true);
            ((XTopWindow2)window).IsMaximized = true;
        }

        private XMultiServiceFactory connect(string[] args)
        {
            // Bootstrap yields the office component context, which is kept in m_xContext; its
            // service manager is then used as the factory.
            m_xContext = uno.util.Bootstrap.bootstrap();

            XMultiServiceFactory factory = (XMultiServiceFactory)m_xContext.getServiceManager();

            return factory;
        }

        public void Dispose()
        {
        }

        private XSpreadsheetDocument initDocument()
        {
            return (XSpreadsheetDocument)((XComponentLoader)mxMSFactory.createInstance("com.sun.star.frame.Desktop")).loadComponentFromURL("private:factory/scalc", "_blank", 0, new PropertyValue[0]);
        }

        private XSpreadsheetDocument initDocument(System.IO.FileInfo file)
        {
            return initDocument(file, new PropertyValue[0]);
        }

        private XSpreadsheetDocument initDocument(System.IO.FileInfo file, PropertyValue[] args)
        {
            XComponentLoader xCLoader = (XComponentLoader)mxMSFactory.createInstance("com.sun.star.frame.Desktop");
            System.Uri uri = new System.Uri(file.FullName);
            string absolute = uri.AbsoluteUri;
            // The "_blank" target opens the document in a new frame, and 0 passes no frame-search
            // flags.
            return (XSpreadsheetDocument)xCLoader.loadComponentFromURL(absolute, "_blank", 0, args);
        }
    }
}

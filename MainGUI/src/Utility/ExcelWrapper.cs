/*
 * Gives one workbook API over two spreadsheet libraries: xls runs on a Syncfusion ExcelEngine and
 * xlsx on an EPPlus ExcelPackage. Every member branches on the format chosen in the constructor.
 * Callers use zero-based sheet, row and column indexes, which each member converts to the
 * one-based form the library expects where needed. The workbook is built in memory, written to the
 * constructor's path by Save, and its library object is released by Dispose or the finalizer.
 */
using System;
using System.Collections.Generic;
using Syncfusion.XlsIO;
using System.IO;
using OfficeOpenXml;

namespace ValbeVio.MainGUI.Utility
{
    public class ExcelWrapper : IDisposable
    {
        public enum ExcelFormat
        {
            xls,
            xlsx
        }

        private ExcelWrapper.ExcelFormat fileFormat;
        private ExcelEngine excelEngine;
        private ExcelPackage excelPackage;
        private string savePath;
        private bool isDisposed;

        public ExcelWrapper.ExcelFormat FileFormat { get { return fileFormat; } }
        public string SavePath { get { return savePath; } }

        public int SheetCount
        {
            get
            {
                return FileFormat == ExcelFormat.xls ? excelEngine.Excel.Worksheets.Count : excelPackage.Workbook.Worksheets.Count;
            }
        }

        public string[] SheetNames
        {
            get
            {
                string[] names = new string[SheetCount];
                if (FileFormat == ExcelFormat.xls)
                {
                    for (int i = 0; i < names.Length; i++)
                        names[i] = excelEngine.Excel.Worksheets[i].Name;
                }
                else
                {
                    // EPPlus worksheets are numbered from 1, so sheet i fills slot i - 1.
                    for (int i = 1; i <= names.Length; i++)
                        names[i - 1] = excelPackage.Workbook.Worksheets[i].Name;
                }

                return names;
            }
        }

        public ExcelWrapper(ExcelWrapper.ExcelFormat format, string path)
        {
            fileFormat = format;
            savePath = path;
            if (format == ExcelFormat.xls)
            {
                excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;
                application.UseNativeStorage = false;
                //Set default worksheet count as 3.
                excelEngine.Excel.Workbooks.Add();
                //Remove extra worksheet.
                excelEngine.Excel.Workbooks[0].Worksheets[2].Remove();
                // Removing index 2 before index 1 keeps the second index valid, leaving a single
                // sheet at index 0.
                excelEngine.Excel.Workbooks[0].Worksheets[1].Remove();
            }
            else
            {
                // The xlsx package starts empty, like the xls workbook, and Save writes it to
                // savePath, so a workbook already at that path is replaced.
                excelPackage = new ExcelPackage();
            }
        }

        ~ExcelWrapper()
        {
            Dispose();
        }

        public object GetCell(int sheet, int row, int col)
        {
            object ret = null;
            if (FileFormat == ExcelFormat.xls)
                ret = excelEngine.Excel.Worksheets[sheet].Range[row + 1, col + 1].Value;
            else
                ret = excelPackage.Workbook.Worksheets[sheet + 1].GetValue(row + 1, col + 1);
            return ret;
        }

        public void SetCell(int sheet, int row, int col, object value)
        {
            if (FileFormat == ExcelFormat.xls)
                excelEngine.Excel.Worksheets[sheet].Range[row + 1, col + 1].Value = value.ToString();
            else
                excelPackage.Workbook.Worksheets[sheet + 1].SetValue(row + 1, col + 1, value);
        }

        public void AddSheet(string name)
        {
            if (FileFormat == ExcelFormat.xls)
                excelEngine.Excel.Workbooks[0].Worksheets.Create(name);
            else
                excelPackage.Workbook.Worksheets.Add(name);
        }

        public void RemoveSheet(int sheet)
        {
            if (FileFormat == ExcelFormat.xls)
                excelEngine.Excel.Workbooks[0].Worksheets[sheet].Remove();
            else
                excelPackage.Workbook.Worksheets.Delete(sheet + 1);
        }

        public void SetSheetName(int sheet, string name)
        {
            // Pads with placeholder sheets until the index exists. With one sheet and sheet = 3,
            // it adds Untitled1, Untitled2 and Untitled3, then renames index 3.
            for (int i = SheetCount; i <= sheet; i++)
            {
                AddSheet("Untitled" + i);
            }
            if (FileFormat == ExcelFormat.xls)
                excelEngine.Excel.Worksheets[sheet].Name = name;
            else
                excelPackage.Workbook.Worksheets[sheet + 1].Name = name;
        }

        public void Save()
        {
            if (FileFormat == ExcelFormat.xls)
                excelEngine.Excel.Workbooks[0].SaveAs(savePath);
            else
                excelPackage.SaveAs(new FileInfo(savePath));
        }

        public void Dispose()
        {
            // The flag makes the library object get released only on the first completed call,
            // including a call from the finalizer. Suppressing finalization afterwards stops a
            // second run.
            if (!isDisposed)
            {
                if (FileFormat == ExcelFormat.xls)
                {
                    // Errors from disposing the engine are swallowed so the flag is still set.
                    try { excelEngine.Dispose(); } catch { };
                }
                else
                {
                    excelPackage.Dispose();
                }
                isDisposed = true;
                GC.SuppressFinalize(this);
            }
        }
    }
}

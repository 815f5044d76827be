/*
 * A mutable point with long x and y coordinates, plus a copy constructor and an assignment method
 * that copy both fields.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Office.Drawing;
using DocumentFormat.OpenXml.Office.CoverPageProps;
using DocumentFormat.OpenXml.Wordprocessing;

namespace XlsxWindows
{
    class XLSXPOINT
    {
        public long x;
        public long y;
        public XLSXPOINT(XLSXPOINT rhs)
        {
            x = rhs.x;
            y = rhs.y;
        }

        public XLSXPOINT()
        {
        }


        /// <summary>
        /// Copies rhs into this and returns this so calls can chain; assigning a point to itself
        /// returns at once.
        /// </summary>
        public XLSXPOINT op_Assign(XLSXPOINT rhs)
        {
            if (this == rhs)
            {
                return this;
            }
            this.x = rhs.x;
            this.y = rhs.y;
            return this;
        }


    }

}

/*
 * Base for both input and output ports. It holds the name, mode, two node names and a unit, plus
 * real and imaginary data tables indexed first by DB block and then by point. GetValue and
 * GetImagValue read those tables with a fallback: instead of throwing, they return Mdm.NaN_value
 * when the table is missing or an index runs past its end. This fallback is what lets MdmWriter
 * print ragged data.
 */
using System;
using System.Collections.Generic;

namespace Agilent.B1500.MdmFileConversion.Mdm
{
    public class MdmPort
    {
        private string name;
        private MdmMode mode;
 
        private string node1;
        private string node2;
        private string unit;

        private List<List<double>> data;
        private List<List<double>> imagData;

        /// <summary>
        /// Leaves the nodes and unit empty and both data tables null; a null name is rejected with
        /// ArgumentNullException.
        /// </summary>
        public MdmPort(string name, MdmMode mode)
        {
            if (name == null)
            {
                throw new ArgumentNullException();
            }

            this.name = name;
            this.mode = mode;

            this.node1 = string.Empty;
            this.node2 = string.Empty;
            this.unit = string.Empty;
            this.data = null;
            this.imagData = null;
        }

        /// <summary>
        /// Rejects a null in any of the four strings; data and imagData are not assigned here and
        /// keep their field default of null.
        /// </summary>
        public MdmPort(string name, MdmMode mode, string node1, string node2, string unit)
        {
            if ((name == null) || (node1 == null) || (node2 == null) || (unit == null))
            {
                throw new ArgumentNullException();
            }

            this.name = name;
            this.mode = mode;

            this.node1 = node1;
            this.node2 = node2;
            this.unit = unit;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// No setter, so the mode is fixed at construction.
        /// </summary>
        public MdmMode Mode
        {
            get { return mode; }
        }

        public string Node1
        {
            get { return node1; }
            set { node1 = value; }
        }

        public string Node2
        {
            get { return node2; }
            set { node2 = value; }
        }

        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        /// <summary>
        /// The outer index is the DB block and the inner index is the point; null marks an output
        /// that MdmWriter leaves out of both the header and the data columns.
        /// </summary>
        public List<List<double>> Data
        {
            get { return data; }
            set { data = value; }
        }

        public List<List<double>> ImagData
        {
            get { return imagData; }
            set { imagData = value; }
        }

        /// <summary>
        /// Example: with 2 blocks of 3 points, GetValue(1,2) returns the stored value, while
        /// GetValue(2,0) and GetValue(0,3) return the placeholder. Negative indices are not checked
        /// and reach the list indexer.
        /// </summary>
        public double GetValue(int i, int j)
        {
            if (data != null)
            {
                if ((i < data.Count) && (j < data[i].Count))
                {
                    return data[i][j];
                }
            }

            return Mdm.NaN_value;
        }

        /// <summary>
        /// Same lookup over the imaginary table; MdmWriter calls it only for R and X outputs.
        /// </summary>
        public double GetImagValue(int i, int j)
        {
            if (imagData != null)
            {
                if ((i < imagData.Count) && (j < imagData[i].Count))
                {
                    return imagData[i][j];
                }
            }

            return Mdm.NaN_value;
        }
    }
}

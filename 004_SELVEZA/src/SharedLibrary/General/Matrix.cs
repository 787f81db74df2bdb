#region Using

using System;
using System.Globalization;
using System.Xml;
using System.Collections;
using System.Xml.Serialization;
using SELVEZA.SharedLibrary.Storage;

#endregion

namespace SELVEZA.SharedLibrary.General
{
	/// <summary>
	/// Rpresents a matrix.
	/// </summary>
	[XmlType("Matrix")]
	public class Matrix : ICloneable, IXmlConvertable
	{
		#region Protected Members

		/// <summary>
		/// Default value of each element of the matrix.
		/// </summary>
		protected object defaultValue = null;

		/// <summary>
		/// Matrix
		/// </summary>
		protected ArrayList matrix;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Matrix"/> class.
		/// </summary>
		/// <param name="rows">Rows.</param>
		/// <param name="columns">Columns.</param>
		public Matrix(int rows, int columns)
		{
			// Every cell starts as null here, because the field initializer runs before the
			// constructor body and nothing else assigns it.
			this.ConstructMe(rows, columns);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Matrix"/> class.
		/// </summary>
		/// <param name="rows">Rows.</param>
		/// <param name="columns">Columns.</param>
		/// <param name="defaultValue">Default value.</param>
		public Matrix(int rows, int columns, object defaultValue)
		{
			// The default must be stored before ConstructMe runs, since ConstructMe fills every
			// cell from this field.
			this.defaultValue = defaultValue;
			this.ConstructMe(rows, columns);
		}

		/// <summary>
		/// Constructs me.
		/// </summary>
		/// <param name="rows">Rows.</param>
		/// <param name="columns">Columns.</param>
		private void ConstructMe(int rows, int columns)
		{
			// Detects the error in the passed arguments.
			if (rows < 1)
			{
				// A matrix always has at least one row and one column; RemoveRow and RemoveColumn
				// keep the same floor later.
				throw new ArgumentOutOfRangeException("Rows", "Rows count should be greater than Zero.");
			}
			if (columns < 1)
			{
				throw new ArgumentOutOfRangeException("Columns", "Column count should be greater than Zero.");
			}
			// Each row is its own ArrayList, so a matrix is a list of lists, and every row must
			// keep the same length as row 0.
			this.matrix = new ArrayList(rows);
			for (int i = 0; i < rows; i++)
			{
				ArrayList row = new ArrayList();
				for (int k = 0; k < columns; k++)
				{
					// Cells share the default reference, so a mutable default object is the same
					// instance in every cell.
					row.Add(this.defaultValue);
				}
				this.matrix.Add(row);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the rows count.
		/// </summary>
		/// <value>Rows count.</value>
		public int Rows
		{
			get
			{
				// This is the number of row lists, which is never below one while the removal
				// guards hold.
				return (this.matrix.Count);
			}
		}

		/// <summary>
		/// Gets the columns count.
		/// </summary>
		/// <value>Columns count.</value>
		public int Columns
		{
			get
			{
				// Columns is read from row 0 only, so it is correct only while all rows have equal
				// length.
				if (this.matrix.Count != 0)
				{
                    return (((ArrayList)matrix[0]).Count);
				}
				return (0);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="row">Row.</param>
		/// <param name="column">Column.</param>
		/// <param name="dataValue">Data value.</param>
		public virtual void SetData(int row, int column, object dataValue)
		{
			// A negative index, or one at or above Rows or Columns, is rejected here.
			if (row < 0 || row >= this.Rows)
			{
				throw new IndexOutOfRangeException("Passed row index is valid for the matrix.");
			}
			if (column < 0 || column >= this.Columns)
			{
				throw new IndexOutOfRangeException("Passed column index is valid for the matrix.");
			}
            ((ArrayList)matrix[row])[column] = dataValue;
		}

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <param name="row">Row.</param>
		/// <param name="column">Column.</param>
		/// <returns>Data value.</returns>
		public virtual object GetData(int row, int column)
		{
			// These are the same bounds as in SetData.
			if (row < 0 || row >= this.Rows)
			{
				throw new IndexOutOfRangeException("Passed row index is valid for the matrix.");
			}
			if (column < 0 || column >= this.Columns)
			{
				throw new IndexOutOfRangeException("Passed column index is valid for the matrix.");
			}
			return (((ArrayList)this.matrix[row])[column]);
		}

		/// <summary>
		/// Clears entire matrix rows and columns.
		/// </summary>
		public void Reset()
		{
			// Columns is read again on every pass, which is fine because it stays the same during
			// a reset.
			for (int row = 0; row < this.Rows; row++)
			{
				for (int column = 0; column < this.Columns; column++)
				{
                    ((ArrayList)matrix[row])[column] = this.defaultValue;
				}
			}
		}

		#region Matrix Row Operations

		/// <summary>
		/// Adds new row at the end of the matrix.
		/// </summary>
		public virtual void AddRow()
		{
			// The new row is sized from Columns so that it passes the length check in
			// AddRow(ArrayList).
			ArrayList newRow = new ArrayList();
			for (int k = 0; k < this.Columns; k++)
			{
				newRow.Add(this.defaultValue);
			}
			this.AddRow(newRow);
		}


		/// <summary>
		/// Adds new row at the end of the matrix.
		/// </summary>
		/// <param name="row">Row.</param>
		public virtual void AddRow(object[] row)
		{
			// The array is copied into a new list, so later changes to the caller's array do not
			// reach the matrix.
			ArrayList newRow = new ArrayList();
			for (int i = 0; i < row.Length; i++)
			{
				newRow.Add(row[i]);
			}
			this.AddRow(newRow);
		}

		/// <summary>
		/// Adds new row at the end of the matrix.
		/// </summary>
		/// <param name="row">Row.</param>
		public virtual void AddRow(ArrayList row)
		{
			// Row lengths must match, because Columns only looks at row 0. A mismatched row would
			// make later column operations fail partway through.
			if (row.Count != this.Columns)
			{
				throw new ArgumentOutOfRangeException("row", "Number of columns in the passed row is not equivalent to the matrix columns count.");
			}
			// The caller's list is stored by reference, so changing it afterwards changes the
			// matrix and can break the equal-length rule.
			this.matrix.Add(row);
		}


		/// <summary>
		/// Inserts a row before a specified row in the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		public virtual void InsertRow(int index)
		{
			ArrayList row = new ArrayList();
			for (int k = 0; k < this.Columns; k++)
			{
				row.Add(this.defaultValue);
			}
			this.InsertRow(index, row);
		}


		/// <summary>
		/// Inserts a row before a specified row in the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="row">Row.</param>
		public virtual void InsertRow(int index, object[] row)
		{
			ArrayList newRow = new ArrayList();
			for (int i = 0; i < row.Length; i++)
			{
				newRow.Add(row[i]);
			}
			this.InsertRow(index, newRow);
		}

		/// <summary>
		/// Inserts a row before a specified row in the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="row">Row.</param>
		public virtual void InsertRow(int index, ArrayList row)
		{
			if (row.Count != this.Columns)
			{
				throw new ArgumentOutOfRangeException("row", "Number of columns in the passed row is not equivalent to the matrix columns count.");
			}
			// An index equal to Rows appends the row, and the new row goes in before the row that
			// was at that index.
			this.matrix.Insert(index, row);
		}

		/// <summary>
		/// Removes a row from the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		public void RemoveRow(int index)
		{
			// This keeps at least one row, because Columns and the serializer need row 0 to exist.
			if (this.Rows == 1)
			{
				throw new ArgumentOutOfRangeException("index", "Number of rows in the matrix can not zero.");
			}
			this.matrix.RemoveAt(index);
		}


		/// <summary>
		/// Sets the row.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="row">Row.</param>
		public virtual void SetRow(int index, object[] row)
		{
			ArrayList newRow = new ArrayList();
			for (int i = 0; i < row.Length; i++)
			{
				newRow.Add(row[i]);
			}
			this.SetRow(index, newRow);
		}

		/// <summary>
		/// Sets the row.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="row">Row.</param>
		public virtual void SetRow(int index, ArrayList row)
		{
			if (row.Count != this.Columns)
			{
				throw new ArgumentOutOfRangeException("row", "Number of columns in the passed row is not equivalent to the matrix columns count.");
			}
			// Cells are copied one by one into the existing row list, so the caller's list is not
			// kept by reference, unlike in AddRow.
			for (int k = 0; k < this.Columns; k++)
			{
                ((ArrayList)matrix[index])[k] = row[k];
			}
		}

		/// <summary>
		/// Gets a row from the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Array of Objects.</returns>
		public virtual object[] GetRow(int index)
		{
			// This returns a fresh array, so changes to it do not touch the matrix.
			Object[] row = new object[this.Columns];
			for (int k = 0; k < this.Columns; k++)
			{
                row[k] = ((ArrayList)matrix[index])[k];
			}
			return (row);
		}

		/// <summary>
		/// Rows the specified index.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Array list.</returns>
		private ArrayList Row(int index)
		{
            // This is a shallow copy: the list is new but the cell objects are shared.
            return ((ArrayList)this.matrix[index]).Clone() as ArrayList;
		}

		#endregion

		#region Matrix Column Operations


		/// <summary>
		/// Adds a new column in the end of the matrix.
		/// </summary>
		public virtual void AddColumn()
		{
			// A column has one entry per row, so it is sized from Rows.
			ArrayList newColumn = new ArrayList();
			for (int k = 0; k < this.Rows; k++)
			{
				newColumn.Add(this.defaultValue);
			}
			this.AddColumn(newColumn);
		}


		/// <summary>
		/// Adds the column.
		/// </summary>
		/// <param name="column">Column.</param>
		public virtual void AddColumn(object[] column)
		{
			ArrayList newColumn = new ArrayList();
			for (int i = 0; i < column.Length; i++)
			{
				newColumn.Add(column[i]);
			}
			this.AddColumn(newColumn);
		}

		/// <summary>
		/// Adds the column.
		/// </summary>
		/// <param name="column">Column.</param>
		public virtual void AddColumn(ArrayList column)
		{
			// A column must have exactly one value per row, or the rows would end up with
			// different lengths.
			if (column.Count != this.Rows)
			{
				throw new ArgumentOutOfRangeException("column", "Number of rows in the passed column is not equivalent to the matrix rows count.");
			}
			// Values go into the rows in order, so column[0] goes to row 0, column[1] to row 1,
			// and so on.
			for (int row = 0; row < this.Rows; row++)
			{
                ((ArrayList)matrix[row]).Add(column[row]);
			}
		}

		/// <summary>
		/// Inserts a column before a specified column in the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		public virtual void InsertColumn(int index)
		{
			ArrayList column = new ArrayList();
			for (int k = 0; k < this.Rows; k++)
			{
				column.Add(this.defaultValue);
			}
			this.InsertColumn(index, column);
		}


		/// <summary>
		/// Inserts a column before a specified column in the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="column">Column.</param>
		public virtual void InsertColumn(int index, object[] column)
		{
			ArrayList newcolumn = new ArrayList();
			for (int i = 0; i < column.Length; i++)
			{
				newcolumn.Add(column[i]);
			}
			this.InsertColumn(index, newcolumn);
		}

		/// <summary>
		/// Inserts a column before a specified column in the matrix.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="column">Column.</param>
		public virtual void InsertColumn(int index, ArrayList column)
		{
			if (column.Count != this.Rows)
			{
				throw new ArgumentOutOfRangeException("column", "Number of rows in the passed column is not equivalent to the matrix rows count.");
			}
			// A bad index throws on the first row, before any row is changed, so the matrix is
			// left as it was.
			for (int row = 0; row < this.Rows; row++)
			{
                ((ArrayList)matrix[row]).Insert(index, column[row]);
			}
		}

		/// <summary>
		/// Removes the column.
		/// </summary>
		/// <param name="index">Index.</param>
		public void RemoveColumn(int index)
		{
			// This keeps at least one column, so every row stays non-empty.
			if (this.Columns == 1)
			{
				throw new ArgumentOutOfRangeException("index", "Number of columns in the matrix can not zero.");
			}
			// A bad index throws on row 0, before any row loses a cell.
			for (int i = 0; i < this.Rows; i++)
			{
                ((ArrayList)matrix[i]).RemoveAt(index);
			}
		}

		/// <summary>
		/// Sets the column.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="column">Column.</param>
		public virtual void SetColumn(int index, object[] column)
		{
			ArrayList newColumn = new ArrayList();
			for (int i = 0; i < column.Length; i++)
			{
				newColumn.Add(column[i]);
			}
			this.SetColumn(index, newColumn);
		}

		/// <summary>
		/// Sets the column.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="column">Column.</param>
		protected virtual void SetColumn(int index, ArrayList column)
		{
			if (column.Count != this.Rows)
			{
				throw new ArgumentOutOfRangeException("column", "Number of rows in the passed column is not equivalent to the matrix rows count.");
			}
			for (int row = 0; row < this.Rows; row++)
			{
                ((ArrayList)matrix[row])[index] = column[row];
			}
		}

		/// <summary>
		/// Gets the column.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Array of Objects.</returns>
		public virtual object[] GetColumn(int index)
		{
			Object[] column = new object[this.Rows];
			for (int row = 0; row < this.Rows; row++)
			{
                // An out-of-range index throws from the ArrayList indexer; no bounds check is made
                // first.
                column[row] = ((ArrayList)matrix[row])[index];
			}
			return (column);
		}

		/// <summary>
		/// Gets the column.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>Object.</returns>
		private ArrayList Column(int index)
		{
			ArrayList column = new ArrayList(this.Rows);
			for (int row = 0; row < this.Rows; row++)
			{
                column.Add(((ArrayList)matrix[row])[index]);
			}
			return (column);
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>Object cloned.</returns>
		public virtual object Clone()
		{
			// The clone keeps this matrix's defaultValue. Cell objects are shared, not copied.
			Matrix m = new Matrix(this.Rows, this.Columns, this.defaultValue);
			for (int r = 0; r < this.Rows; r++)
			{
                // SetRow copies values into the clone's own row lists, so the two matrices do not
                // share row lists.
                m.SetRow(r, this.GetRow(r));
			}
			return (m);
		}

		#endregion

		#region IXmlConvertable Members

		/// <summary>
		/// Froms the XML element.
		/// </summary>
		/// <param name="element">Element.</param>
		/// <returns>Object.</returns>
		public virtual object FromXmlElement(XmlElement element)
		{
			// The element passed in is the matrix element that ToXmlElement writes.
			XmlElement root = element;
			// Rows are written into the existing grid with SetRow, so the document must have at
			// most Rows rows, each with exactly Columns cells. The grid is not resized.
			for (int r = 0; r < root.ChildNodes.Count; r++)
			{
				XmlElement row = (XmlElement)root.ChildNodes[r];
				ArrayList newRow = new ArrayList();
				for (int c = 0; c < row.ChildNodes.Count; c++)
				{
					XmlElement column = (XmlElement)row.ChildNodes[c];
					// Each cell is read back as the type written with it; a cell without a type is
					// an int, and one without a value is null.
					XmlAttribute value = column.Attributes["value"];
					TypeCode type = column.HasAttribute("type") ?
						(TypeCode)Enum.Parse(typeof(TypeCode), column.GetAttribute("type")) : TypeCode.Int32;
					newRow.Add(Convert.ChangeType(value == null ? null : value.Value, type, CultureInfo.InvariantCulture));
				}
				this.SetRow(r, newRow);
			}
			return (this);
		}

		/// <summary>
		/// Toes the XML element.
		/// </summary>
		/// <param name="doc">XmlDocument.</param>
		/// <returns>XmlElement.</returns>
		public virtual XmlElement ToXmlElement(XmlDocument doc)
		{
			string type;
			Type t = this.GetType();
			XmlTypeAttribute xta = 
				(XmlTypeAttribute)Attribute.GetCustomAttribute(t, typeof(XmlTypeAttribute));
			if (xta != null)
			{
				type = xta.TypeName;
			}
			else
			{
				type = t.Name;
			}
			// The output is Row and Column child elements, with each cell stored as text in a
			// value attribute and its type in a type attribute.
			XmlElement element = doc.CreateElement(type);
			for (int r = 0; r < this.Rows; r++)
			{
				XmlElement rowElement = doc.CreateElement("Row");
				for (int c = 0; c < this.Columns; c++)
				{
					XmlElement columnElement = doc.CreateElement("Column");
					// A null cell is written with type Empty and no value.
					object cell = this.GetData(r, c);
					columnElement.SetAttribute("type", Convert.GetTypeCode(cell).ToString());
					if (cell != null)
					{
						columnElement.SetAttribute("value", Convert.ToString(cell, CultureInfo.InvariantCulture));
					}
					rowElement.AppendChild(columnElement);
				}
				element.AppendChild(rowElement);
			}
			return (element);
		}

		#endregion

		#endregion
	}
}

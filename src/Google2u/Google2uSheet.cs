/*
 * Shared parts of the data sheets. The sheet keeps row names and parsed rows in two lists whose
 * indices match. The row base class turns cell strings into typed values and reads them back as
 * strings through Columns and Values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Google2u
{
	public class Google2uSheet<T> : MonoBehaviour where T : class
	{
		public string[] rowNames = new string[0];
		public List<T> Rows = new List<T>();

		protected void AddRows(int columns, Func<string[], T> newRow, params string[] cells)
		{
			List<string> names = new List<string>(rowNames);
			// A trailing group shorter than columns is dropped: 7 cells with columns 3 make two
			// rows, and the last cell is ignored.
			for (int i = 0; i + columns <= cells.Length; i += columns)
			{
				string[] c = new string[columns];
				Array.Copy(cells, i, c, 0, columns);
				names.Add(c[0]);
				Rows.Add(newRow(c));
			}
			rowNames = names.ToArray();
		}

		public T GetRow(string in_RowString)
		{
			// A linear search: a duplicate name returns the first match, and an unknown name
			// returns null.
			int i = Array.IndexOf(rowNames, in_RowString);
			return i < 0 ? null : Rows[i];
		}
	}

	public abstract class Google2uRow : IGoogle2uRow
	{
		protected abstract string[] Columns { get; }
		protected abstract object[] Values { get; }

		protected static int Int(string col, string cell)
		{
			int value;
			// On failure, value keeps TryParse's 0 and the error is only logged. NumberStyles.Any
			// also accepts thousands separators, so "5,000" would give 5000.
			if (!int.TryParse(cell, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
				Debug.LogError("Failed To Convert " + col + " string: " + cell + " to int");
			return value;
		}

		protected static float Float(string col, string cell)
		{
			float value;
			if (!float.TryParse(cell, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
				Debug.LogError("Failed To Convert " + col + " string: " + cell + " to float");
			return value;
		}

		protected static bool Bool(string col, string cell)
		{
			bool value;
			if (!bool.TryParse(cell, out value))
				Debug.LogError("Failed To Convert " + col + " string: " + cell + " to bool");
			return value;
		}

		public int Length {
			get { return Columns.Length; }
		}

		public string this[int i] {
			get { return GetStringDataByIndex(i); }
		}

		public string GetStringDataByIndex(int index) {
			// An index outside the columns gives the empty string; this includes the -1 that
			// GetStringData passes for an unknown column name.
			return index >= 0 && index < Length ? Values[index].ToString() : string.Empty;
		}

		public string GetStringData(string colID) {
			return GetStringDataByIndex(Array.IndexOf(Columns, colID));
		}

		public override string ToString() {
			string ret = string.Empty;
			for (int i = 0; i < Length; i++)
				ret += "{" + Columns[i] + " : " + this[i] + "} ";
			return ret;
		}
	}
}

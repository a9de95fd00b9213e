/*
 * Loads CSV tables from Resources into typed records. ReadCSV splits the text into rows of cells;
 * the first two rows are headers and are skipped, and each later row becomes a new T whose public
 * properties are set by column position with Convert.ChangeType. Datatable keeps the records in an
 * array in file order, while DatatableKeyed puts them in a dictionary keyed on the property marked
 * with DatatableKeyAttribute. The records stay null until LoadCoroutine has run to the end as a
 * coroutine.
 */
namespace Briteto
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Reflection;

    using UnityEngine;

    /************************************************************/
    /********** Datatable Attributes ****************************/
    /************************************************************/
    [AttributeUsage(AttributeTargets.Property)]
    public class DatatableKeyAttribute : System.Attribute
    {
    }

    /************************************************************/
    /********** Datatable Base **********************************/
    /************************************************************/
    public abstract class DatatableBase
    {
        protected TextAsset textAsset;

        protected const int HeaderRowCount = 2;

        public abstract IEnumerator LoadCoroutine(string assetPath);

        protected static string[][] ReadCSV(string csvText)
        {
            // Lines are split on carriage return only. With CRLF endings the line feed left at the
            // start of each line is skipped, because no alternative of the cell pattern matches a
            // line feed.
            string[] csvLines = csvText.Split("\r"[0]);
            int lines = csvLines.Length;
            int columns = 0;

            for (int l = 0; l < lines; l++)
            {
                string[] values = SplitCSVLine(csvLines[l]);
                columns = Mathf.Max(columns, values.Length);
            }

            string[][] stringData = new string[lines][];

            for (int l = 0; l < lines; l++)
            {
                string[] values = SplitCSVLine(csvLines[l]);
                if (values.Length > 0)
                {
                    stringData[l] = values;
                }
            }

            // Null rows are left out: a blank line, or the empty last line after a final line
            // break, is no row.
            return stringData.Where(row => row != null).ToArray();
        }

        /// <summary>
        /// Each match is one cell, taken from the named group x: an empty cell when a comma comes
        /// next, a quoted cell without its outer quotes (doubled quotes stay as they are), or the
        /// text up to the next comma. Example: a,,"b,c" gives a, an empty cell, and b,c. A trailing
        /// comma adds no empty cell, and spaces are kept.
        /// </summary>
        protected static string[] SplitCSVLine(string line)
        {
            return (from Match m in Regex.Matches(line, @"(((?<x>(?=[,]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)", RegexOptions.ExplicitCapture)
            select m.Groups[1].Value).ToArray();
        }
    }

    /************************************************************/
    /********** Datatable ***************************************/
    /************************************************************/
    public class Datatable<T> : DatatableBase where T : class, new()
    {
        protected T[] data;

        public T GetRecordByIndex(int i)
        {
            return data[i];
        }

        public int GetRecordCount()
        {
            return data.Length;
        }

        /// <summary>
        /// Returns the table's own array, not a copy.
        /// </summary>
        public T[] GetRecords()
        {
            return data;
        }

        /// <summary>
        /// Yielding the request suspends the coroutine until the asynchronous load completes.
        /// </summary>
        public override IEnumerator LoadCoroutine(string assetPath)
        {
            ResourceRequest request = Resources.LoadAsync<TextAsset>(assetPath);

            yield return request;

            // A missing asset leaves textAsset null and the next line throws.
            textAsset = request.asset as TextAsset;

            string[][] stringData = DatatableBase.ReadCSV(textAsset.text);

            if (stringData != null)
            {
                // A file with fewer than two rows gives a negative size here, and the allocation
                // throws.
                data = new T[stringData.Length - HeaderRowCount];

                PropertyInfo[] properties = typeof(T).GetProperties();

                for (int row = HeaderRowCount; row < stringData.Length; row++)
                {
                    T dataObject = new T();

                    string[] rowData = stringData[row];

                    // Column i goes to the i-th property GetProperties returns. Cells beyond the
                    // property count are ignored, and properties beyond a short row keep their
                    // defaults: a row of 2 cells for a 3-property type leaves the third unset.
                    int propertyCount = Mathf.Min(properties.Length, rowData.Length);

                    for (int i = 0; i < propertyCount; i++)
                    {
                        // Values are read in the invariant culture (a '.' decimal point), whatever the
                        // device's locale. An empty cell for a numeric property throws FormatException.
                        properties[i].SetValue(dataObject, Convert.ChangeType(rowData[i], properties[i].PropertyType, CultureInfo.InvariantCulture), null);
                    }

                    data[row - HeaderRowCount] = dataObject;
                }
            }
        }

        public void DebugLogData()
        {
            if (data != null)
            {
                Debug.Log("DebugLogData");
                for (int row = 0; row < data.Length; ++row)
                {
                    Debug.Log(String.Format("data [{0}] {1}", row, data[row]));
                }
            }
            else
            {
                Debug.Log("DebugLogData : data is null!!!");
            }
        }
    }

    /************************************************************/
    /********** DatatableKeyed **********************************/
    /************************************************************/
    public class DatatableKeyed<TKey, T> : DatatableBase where T : class, new()
    {
        protected Dictionary<TKey, T> data;

        /// <summary>
        /// Throws KeyNotFoundException for a missing key; GetRecordByKeyUnchecked returns null
        /// instead.
        /// </summary>
        public T GetRecordByKey(TKey key)
        {
            return data[key];
        }

        public T GetRecordByKeyUnchecked(TKey key)
        {
            T value;
            data.TryGetValue(key, out value);
            return value;
        }

        public int GetRecordCount()
        {
            return data.Count;
        }

        public Dictionary<TKey, T> GetRecords()
        {
            return data;
        }

        public override IEnumerator LoadCoroutine(string assetPath)
        {
            ResourceRequest request = Resources.LoadAsync<TextAsset>(assetPath);

            yield return request;

            textAsset = request.asset as TextAsset;

            string[][] stringData = DatatableBase.ReadCSV(textAsset.text);

            if (stringData != null)
            {
                PropertyInfo[] properties = typeof(T).GetProperties();

                // With no marked property, the key comes from the first property.
                int dataTableKeyPropertyIndex = 0;

                for (int i = 0; i < properties.Length; ++i)
                {
                    bool isDatatableKey = Attribute.IsDefined(properties[i], typeof(DatatableKeyAttribute));

                    if (isDatatableKey)
                    {
                        dataTableKeyPropertyIndex = i;
                        break;
                    }
                }

                data = new Dictionary<TKey, T>();

                for (int row = HeaderRowCount; row < stringData.Length; row++)
                {
                    T dataObject = new T();

                    string[] rowData = stringData[row];

                    int propertyCount = Mathf.Min(properties.Length, rowData.Length);

                    for (int i = 0; i < propertyCount; i++)
                    {
                        properties[i].SetValue(dataObject, Convert.ChangeType(rowData[i], properties[i].PropertyType, CultureInfo.InvariantCulture), null);
                    }

                    // The cast requires TKey to be the key property's type, or
                    // InvalidCastException is thrown; a duplicate key makes Add throw
                    // ArgumentException and ends the load.
                    data.Add((TKey)properties[dataTableKeyPropertyIndex].GetValue(dataObject, null), dataObject);
                }
            }
        }

        public void DebugLogData()
        {
            if (data != null)
            {
                Debug.Log("DebugLogData");
                foreach (KeyValuePair<TKey, T> pair in data)
                {
                    Debug.Log(String.Format("data[{0}] = {1}", pair.Key, pair.Value));
                }
            }
            else
            {
                Debug.Log("DebugLogData : data is null!!!");
            }
        }
    }
}

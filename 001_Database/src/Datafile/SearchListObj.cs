/*
 * Describes saved searches and turns each one into a SQL condition string. A SearchListItemObj
 * holds a name, a checked flag, a list of parameter rows and user ids. Its GetQueryStr joins the
 * rows, in list order, into a run of conditions with an optional trailing LIMIT. SearchListObj
 * keeps all saved searches in one static list: Save serializes it to XML under Misc/snd_items in
 * the config, and Load reads it back from there.
 */
using Calrizo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;

namespace Datafile
{
    /// <summary>
    /// One condition row of a search. GetQueryStr reads AndOr, SearchFor, Operator, Value and
    /// ValueDatatype, and tests the type against TEXT, NUMERIC and DATE.
    /// </summary>
    public class SearchItemParamObj
    {
        public bool IsGroupBy;
        public bool IsIndent;
        public string AndOr;
        public string IsNot;
        public string Operator;
        public string SearchFor;
        public string Value;
        public string ValueDatatype;
    }

    public class SearchListItemObj
    {
        public string name;

        public bool isChecked;

        public List<SearchItemParamObj> siParams;

        public List<int> user_id_list;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetQueryStr()
        {
            string str = "";
            string limit = "";
            // Each row appends "AndOr `column` Operator value " in list order. The first row's
            // AndOr is emitted too, so whatever the caller puts in front must fit it.
            foreach (SearchItemParamObj searchItemParamObj in this.siParams)
            {
                // The SQL column name comes from Helpers.GetLabelByName, not straight from
                // SearchFor.
                string columnByName = Helpers.GetLabelByName(searchItemParamObj.SearchFor);
                bool flag = searchItemParamObj.ValueDatatype == "DATE";
                string item = searchItemParamObj.Value;
                if (flag)
                {
                    // Dates are parsed in the current culture and rewritten in the invariant
                    // culture, so the SQL always gets yyyy-MM-dd HH:mm:ss. With "<", one day is
                    // subtracted first, so day D becomes day D-1 at the same time.
                    DateTime value = DateTime.Parse(searchItemParamObj.Value, CultureInfo.CurrentCulture);
                    if (searchItemParamObj.Operator == "<")
                    {
                        value = value.Subtract(TimeSpan.FromDays(1));
                    }
                    item = value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                // search_text is always added, even with an empty value, in double quotes with
                // inner double quotes doubled.
                if (columnByName == "search_text")
                {
                    string str1 = str;
                    object[] andOr = new object[] { str1, searchItemParamObj.AndOr, " `", columnByName, "` ", searchItemParamObj.Operator, ' ' };
                    str = string.Concat(andOr);
                    str = string.Concat(str, "\"", (item ?? "").Replace("\"", "\"\""), "\" ");
                }
                else if (searchItemParamObj.Value != "")
                {
                    if (searchItemParamObj.ValueDatatype == "NUMERIC" && columnByName == "Limit")
                    {
                        // The Limit row adds a LIMIT clause with the value unquoted, after all
                        // conditions.
                        limit = string.Concat(" LIMIT ", item);
                    }
                    else
                    {
                        // TEXT and DATE values get single quotes with inner single quotes doubled;
                        // NUMERIC and other types go in without quotes.
                        string quote = (searchItemParamObj.ValueDatatype == "TEXT" || flag ? "'" : "");
                        str = string.Concat(new string[] { str, searchItemParamObj.AndOr, " `", columnByName, "` ", searchItemParamObj.Operator, " ", quote, (item ?? "").Replace("'", "''"), quote, " " });
                    }
                }
            }
            // The LIMIT goes after every condition; with several Limit rows, the last one wins.
            return str + limit;
        }
    }

    public class SearchListObj
    {
        /// <summary>
        /// Static, so all code shares one list; Load replaces it as a whole.
        /// </summary>
        public static List<SearchListItemObj> list = new List<SearchListItemObj>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Save()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<SearchListItemObj>));
            StringWriter stringWriter = new StringWriter();
            XmlWriter xmlWriter = XmlWriter.Create(stringWriter);
            xmlSerializer.Serialize(xmlWriter, SearchListObj.list);
            string outerXml = stringWriter.ToString();
            xmlWriter.Close();
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, the XmlDocument does not resolve external resources while parsing.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(outerXml);
            // Taking only the root element's OuterXml drops the XML declaration from the stored
            // text.
            outerXml = xmlDocument.DocumentElement.OuterXml;
            MyConfig.config.configHandler.Set("Misc", "snd_items", outerXml);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            bool flag;

            // Both the section and the key must exist; otherwise the list keeps its current
            // contents.
            flag = (MyConfig.config.configHandler.ContainsSection("Misc") ? MyConfig.config.configHandler.ContainsKey("Misc", "snd_items") : false);
            if (flag)
            {
                string value = MyConfig.config.configHandler.Get("Misc", "snd_items");
                // The stored XML passes through a file named tmp.xml in the current directory,
                // which is deleted after reading.
                FileStream fileStream = new FileStream("tmp.xml", FileMode.Create, FileAccess.Write);
                StreamWriter streamWriter = new StreamWriter(fileStream);
                streamWriter.Write(value);
                streamWriter.Close();
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<SearchListItemObj>));
                FileStream fileStream1 = new FileStream("tmp.xml", FileMode.Open);
                SearchListObj.list = (List<SearchListItemObj>)xmlSerializer.Deserialize(XmlReader.Create(fileStream1));
                fileStream1.Close();
                File.Delete("tmp.xml");
            }
        }
    }
}

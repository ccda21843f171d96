/*
 * Fetches text from a URL and, when Type is "URLData", splits it into name/value entries kept in
 * three parallel lists. Refresh reads the whole response, splits it on VariableSeparator into
 * entries and then splits each entry on ValueSeparator. The first parse fills VariableNames,
 * VariableData and VariablePreviousData. Each later parse moves the current value into
 * VariablePreviousData before storing the new one. InitializeData records whether the lists have
 * been built yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace QuabeTix
{
    public class URLData
    {
        public URLData(string url, string name, object elementName, string path, bool multiValue, string variableSeparator, string valueSeparator, int index, string type, string initialValue)
        {
            URL = url;
            Name = name;
            ElementName = elementName;
            Path = path;
            MultiValue = multiValue;
            VariableSeparator = variableSeparator;
            ValueSeparator = valueSeparator;
            Index = index;
            Type = type;
            InitialValue = initialValue;

            VariableData = new List<string>();
            VariableNames = new List<string>();
            VariablePreviousData = new List<string>();

            // Makes the first URLData parse build the lists instead of updating them.
            InitializeData = true;
        }

        private bool InitializeData;

        public string Name { get; set; }
        public string RawData { get; set; }
        public object ElementName { get; set; }
        public string Path { get; set; }
        public bool MultiValue { get; set; }
        public string URL { get; set; }
        public string Type { get; set; }
        public object Value { get; set; }
        public string ValueSeparator { get; set; }
        public string VariableSeparator { get; set; }
        public int Index { get; set; }
        public string InitialValue { get; set; }

        /// <summary>
        /// These three lists are kept parallel: position i in each one belongs to the same
        /// variable.
        /// </summary>
        public List<string> VariableNames { get; set; }
        public List<string> VariableData { get; set; }
        public List<string> VariablePreviousData { get; set; }

        public void Refresh()
        {
            // The request runs synchronously, and a network or HTTP failure throws out of Refresh
            // before any list is touched.
            WebRequest webRequest = HttpWebRequest.Create(URL);
            using (Stream stream = webRequest.GetResponse().GetResponseStream())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string data = reader.ReadToEnd();
                    // For any other Type the response is read and then dropped, leaving RawData,
                    // the lists and InitializeData unchanged.
                    if (Type == "URLData")
                    {
                        RawData = data;

                        string[] separators = { VariableSeparator };
                        // With VariableSeparator ";" and ValueSeparator "=", the text "a=1;b=2"
                        // gives the entries "a=1" and "b=2". StringSplitOptions.None keeps empty
                        // entries, so a trailing ";" adds an entry named "" that holds
                        // InitialValue.
                        string[] lines = RawData.Split(separators, StringSplitOptions.None);
                        int index = 0;
                        foreach (string line in lines)
                        {
                            //split the line into a variable name and a data value
                            string[] valueSeparators = { ValueSeparator };
                            // An entry with no ValueSeparator gives one part and an entry with two
                            // or more gives three or more parts; both cases fall back to
                            // InitialValue below.
                            string[] varData = line.Split(valueSeparators, StringSplitOptions.None);
                            // The first call builds the lists. Later calls match entries by
                            // position only, so responses must keep the same order. An entry past
                            // the end of the lists is added, starting from InitialValue.
                            if (InitializeData == true)
                            {
                                //Populate the VariableNames string array
                                VariableNames.Add(varData[0]);
                                // The placeholders are added first so that the indexed writes
                                // below have a slot at index.
                                VariablePreviousData.Add(InitialValue);
                                VariableData.Add(InitialValue);
                                //populate the initial data
                                if (varData.Count() == 2)
                                {
                                    VariablePreviousData[index] = varData[1];
                                    VariableData[index] = varData[1];
                                }
                                else
                                {
                                    VariablePreviousData[index] = InitialValue;
                                    VariableData[index] = InitialValue;
                                }

                            }
                            else
                            {
                                // Names at positions that already exist are never rewritten, even
                                // if the response now has a different name at that position.
                                if (index == VariableNames.Count)
                                {
                                    VariableNames.Add(varData[0]);
                                    VariablePreviousData.Add(InitialValue);
                                    VariableData.Add(InitialValue);
                                }
                                // Copying before overwriting keeps the last value. For example,
                                // with a stored value of 1, a new "a=5" leaves previous at 1 and
                                // current at 5. For an entry added just above, this copies
                                // InitialValue.
                                VariablePreviousData[index] = VariableData[index];
                                if (varData.Count() == 2)
                                {
                                    VariableData[index] = varData[1];
                                }
                                else
                                {
                                    VariableData[index] = InitialValue;
                                }
                            }
                            index++;


                        }

                        // Entries beyond the length of a shorter later response keep the values
                        // they had from earlier calls.
                        InitializeData = false;
                    }
                }
            }
        }
    }
}

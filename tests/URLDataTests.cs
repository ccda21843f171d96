/*
 * Serves text from a temporary file and checks how Refresh splits it into names and values. It
 * also checks that each refresh moves the current values into the previous list, and that any type
 * other than "URLData" leaves every list empty.
 */
using System;
using System.IO;
using Xunit;

namespace QuabeTix.Tests
{
    public class URLDataTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary file,
        /// which Dispose deletes afterwards.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        private URLData Serve(string data, string type)
        {
            File.WriteAllText(file, data);
            // AbsoluteUri turns the temporary path into a file URI, so Refresh reads the text that
            // was just written.
            return new URLData(new Uri(file).AbsoluteUri, "monitor", null, "", true, "&", "=", 0, type, "none");
        }

        [Fact]
        public void RefreshSplitsNamesAndValues()
        {
            URLData urlData = Serve("a=1&b=2", "URLData");

            urlData.Refresh();

            Assert.Equal("a=1&b=2", urlData.RawData);
            Assert.Equal(new[] { "a", "b" }, urlData.VariableNames);
            Assert.Equal(new[] { "1", "2" }, urlData.VariableData);
            // The first refresh has no earlier values, so the previous list holds the same values
            // as the current one.
            Assert.Equal(new[] { "1", "2" }, urlData.VariablePreviousData);
        }

        [Fact]
        public void LaterRefreshKeepsPreviousValuesAndMissingValuesGetInitialValue()
        {
            URLData urlData = Serve("a=1&b=2&c", "URLData");
            urlData.Refresh();
            Assert.Equal(new[] { "1", "2", "none" }, urlData.VariableData);

            // After "a=1&b=2&c", c has no "=" and gets "none". Refreshing with "a=5&b&c=9" moves
            // 1, 2, none into the previous list and gives 5, none, 9.
            File.WriteAllText(file, "a=5&b&c=9");
            urlData.Refresh();

            Assert.Equal(new[] { "a", "b", "c" }, urlData.VariableNames);
            Assert.Equal(new[] { "1", "2", "none" }, urlData.VariablePreviousData);
            Assert.Equal(new[] { "5", "none", "9" }, urlData.VariableData);

            File.WriteAllText(file, "a=6&b=3&c=9");
            urlData.Refresh();

            Assert.Equal(new[] { "5", "none", "9" }, urlData.VariablePreviousData);
            Assert.Equal(new[] { "6", "3", "9" }, urlData.VariableData);
        }

        [Fact]
        public void LaterResponseWithMoreEntriesAddsThem()
        {
            URLData urlData = Serve("a=1", "URLData");
            urlData.Refresh();

            File.WriteAllText(file, "a=2&b=7");
            urlData.Refresh();

            Assert.Equal(new[] { "a", "b" }, urlData.VariableNames);
            // b first appears in this response, so its previous value is "none", while a keeps 1
            // from the earlier refresh.
            Assert.Equal(new[] { "1", "none" }, urlData.VariablePreviousData);
            Assert.Equal(new[] { "2", "7" }, urlData.VariableData);
        }

        [Fact]
        public void OtherTypeFillsNoList()
        {
            URLData urlData = Serve("a=1&b=2", "XMLData");

            urlData.Refresh();

            // With "XMLData" instead of "URLData", RawData stays null and neither list gets any
            // entries.
            Assert.Null(urlData.RawData);
            Assert.Empty(urlData.VariableNames);
            Assert.Empty(urlData.VariableData);
        }
    }
}

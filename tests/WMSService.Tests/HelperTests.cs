/*
 * Calls Session, the string and dictionary extensions and PrivateFunc directly, without the web
 * service, and checks each result.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace WMSService.Tests
{
    /// <summary>
    /// The shared helpers Session, StringExtension and DictionaryExtension, in-process.
    /// </summary>
    public class HelperTests
    {
        [Fact]
        public void SessionIsSharedAndItsReservedNamesGiveTheClock()
        {
            // Values set on one Session are read back through a new one, so the store is shared
            // across instances.
            new Session().setAttribute("warehouse34", "W34");
            new Session().setAttribute("date", "stored");
            var session = new Session();
            Assert.Equal("W34", session.getAttribute("warehouse34"));
            // getAttribute answers today's date for "date" even though "stored" was set under that
            // name. getObjectAttribute returns the stored value, and "#date" gives the date.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), session.getAttribute("date"));
            Assert.Equal("stored", session.getObjectAttribute("date"));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), session.getObjectAttribute("#date"));
            // A missing name reads as "" rather than null.
            Assert.Equal("", session.getAttribute("nosuch34"));
        }

        [Fact]
        public void ExtensionsQuoteSkipTheStatusRowAndReadMissingKeysEmpty()
        {
            // Items are split on commas by default, and each is wrapped in quotes with any inner
            // quote doubled.
            Assert.Equal("('a','b''c')", "a,b'c".GetInFormat());
            Assert.Equal("('a','b')", "a|b".GetInFormat("|"));
            var rows = new string[,] { { "0", null }, { "01", "A" }, { "02", "B" } };
            // Row 0 is the status row and is skipped. Column 2 is past the last column and gives
            // "".
            Assert.Equal("A,B", rows.GetDataList(1));
            Assert.Equal("", rows.GetDataList(2));
            // The dictionary's default comparer is case-sensitive, so "A" misses "a" and reads as
            // "".
            Assert.Equal("", new Dictionary<string, string> { { "a", "1" } }.GetValue("A"));
        }

        [Fact]
        public void PrivateFuncPadsToTheFullLength()
        {
            // "1" is padded on the left with "0" to a length of 4.
            Assert.Equal("0001", new PrivateFunc().AutoCompletion("1", 4, "0"));
        }
    }
}

/*
 * Tests three helpers in isolation. The JSON converters are written through a JsonTextWriter over
 * a StringWriter and read back through a JsonTextReader, ExceptionParser flattens an
 * inner-exception chain, and NoticeTaskQueue orders entries by priority.
 */
using System;
using System.Drawing;
using System.IO;
using BrivaTec.Core;
using BrivaTec.Core.Collection;
using BrivaTec.Core.Tools;
using BrivaTec.Widgets.Json.Converters;
using Newtonsoft.Json;
using Xunit;

namespace BrivaTec.Tests
{
    /// <summary>
    /// The JSON converters, the exception text and the order of the notice queue.
    /// </summary>
    public class ToolTests
    {
        /// <summary>
        /// Calls WriteJson directly, without a serializer, and returns the written text.
        /// </summary>
        private static string Write(BrivaTec.Widgets.Json.JsonConverter converter, object value)
        {
            StringWriter text = new StringWriter();
            converter.WriteJson(new JsonTextWriter(text), value);
            return text.ToString();
        }

        [Fact]
        public void ConvertersWriteTicksAndColoursAndReadTicksBack()
        {
            AspNetAjaxDateTimeConverter dates = new AspNetAjaxDateTimeConverter();
            // A UTC instant shown as local time. The output is still UTC milliseconds since the
            // Unix epoch between @ signs: 2009-02-15 00:00:00.500 UTC is 1234656000500.
            DateTime local = new DateTime(2009, 2, 15, 0, 0, 0, 500, DateTimeKind.Utc).ToLocalTime();

            string json = Write(dates, local);
            JsonTextReader reader = new JsonTextReader(new StringReader(json));
            // Moves onto the string token so ReadJson sees the value.
            reader.Read();

            Assert.Equal("\"@1234656000500@\"", json);
            Assert.Equal(local.ToUniversalTime(), (DateTime)dates.ReadJson(reader, typeof(DateTime)));
            Assert.True(dates.CanConvert(typeof(DateTime)));
            // Named colours are written by name and others as hex, so 255,128,0 becomes #FF8000.
            Assert.Equal("\"#FF8000\"", Write(new HtmlColorConverter(), Color.FromArgb(255, 128, 0)));
            Assert.Equal("\"Red\"", Write(new HtmlColorConverter(), Color.Red));
            Assert.Throws<NotImplementedException>(() => new HtmlColorConverter().ReadJson(reader, typeof(Color)));
        }

        [Fact]
        public void ExceptionTextCoversFourInnerLevels()
        {
            // Six chained exceptions, but only e0 to e4 appear: the outer message, then four inner
            // levels, each prefixed with one more "inner.". trace holds the same four prefixes
            // with nothing after them.
            Exception ex = new Exception("e0", new Exception("e1", new Exception("e2", new Exception("e3", new Exception("e4", new Exception("e5"))))));
            string trace;

            string text = ExceptionParser.ParseException(ex, out trace);

            Assert.Equal("e0" + Environment.NewLine + "inner:e1inner.inner:e2inner.inner.inner:e3inner.inner.inner.inner:e4", text);
            Assert.Equal("inner:inner.inner:inner.inner.inner:inner.inner.inner.inner:", trace);
        }

        [Fact]
        public void QueueHandsOutTheHighestPriorityFirstAndClampsOutOfRange()
        {
            NoticeTaskQueue<string> queue = new NoticeTaskQueue<string>();
            // Out-of-range priorities are clamped: 9 leaves first as Highest and -5 leaves last as
            // Lowest. Between them, 2 comes before 1. An empty queue returns null.
            queue.Enqueue(new NoticeTaskModel<string>("normal", 2));
            queue.Enqueue(new NoticeTaskModel<string>("below", -5));
            queue.Enqueue(new NoticeTaskModel<string>("above", 9));
            queue.Enqueue(new NoticeTaskModel<string>("low", 1));

            Assert.Equal(NoticePriority.Highest, queue.Dequeue().Priority);
            Assert.Equal("normal", queue.Dequeue().Notice);
            Assert.Equal("low", queue.Dequeue().Notice);
            NoticeTaskModel<string> last = queue.Dequeue();
            Assert.Equal("below", last.Notice);
            Assert.Equal(NoticePriority.Lowest, last.Priority);
            Assert.Null(queue.Dequeue());
        }
    }
}

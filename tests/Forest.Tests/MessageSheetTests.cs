using System.Linq;
using Priratix;
using Xunit;

namespace Forest.Tests
{
    public class MessageSheetTests
    {
        public class Attrs
        {
            public bool nonWait { get; set; }
            public TextHAlign hAlign { get; set; }
            public float speed { get; set; }
        }

        const string Sheet = @"{
  ""type"": ""gzmsgj"", ""version"": 1,
  ""tags"": [ { ""name"": ""ruby"", ""hasRange"": true,
               ""parameters"": [ { ""name"": ""text"", ""type"": ""string"", ""defaultValue"": null } ] } ],
  ""records"": [
    { ""label"": ""greeting"", ""attrs"": { ""nonWait"": true, ""hAlign"": ""Center"", ""speed"": 2, ""unknown"": 1 },
      ""texts"": [
        [ { ""t"": ""t"", ""v"": ""Hello, "" }, { ""t"": ""x"", ""i"": 0 }, { ""t"": ""n"" },
          { ""t"": ""co"", ""v"": ""FF000080"" }, { ""t"": ""t"", ""v"": ""red"" }, { ""t"": ""cc"" },
          { ""t"": ""p"" },
          { ""t"": ""u"", ""k"": ""ruby"", ""p"": { ""text"": ""もり"" } }, { ""t"": ""t"", ""v"": ""森"" }, { ""t"": ""q"", ""k"": ""ruby"" },
          { ""t"": ""x"", ""i"": 3 } ],
        [ { ""t"": ""t"", ""v"": ""OK"" }, { ""t"": ""p"" }, { ""t"": ""t"", ""v"": ""Cancel"" } ] ] } ] }";

        [Fact]
        public void SheetReadsIntoMessagesWithPagesColoursAndMacros()
        {
            var sheet = MessageSheetReader.Read<Attrs>(Sheet);
            var message = sheet.Messages["greeting"];
            var attrs = (Attrs)message.Attribute;
            Assert.True(attrs.nonWait);
            Assert.Equal(TextHAlign.Center, attrs.hAlign);
            Assert.Equal(2f, attrs.speed);

            var body = message.Texts[0].Tokens;
            Assert.Equal(2, body.NumPages());
            Assert.Equal("Hello, Forest\nred", body.GetPage(0).ToPlainText("Forest"));
            Assert.Equal("Hello, Forest\n<color=#ff000080>red</color>", body.GetPage(0).ToRichText("Forest"));
            Assert.Equal("森[3]", body.GetPage(1).ToPlainText("Forest"));
            Assert.Equal("もり", body.OfType<CustomTagToken>().Single().Parameters["text"]);
            Assert.Equal(new[] { "OK", "Cancel" }, new[] { 0, 1 }.Select(i => message.Texts[1].Tokens.GetPage(i).ToPlainText()));
        }

        [Fact]
        public void AnotherFormatOrADuplicateLabelIsRefused()
        {
            Assert.Throws<System.InvalidOperationException>(() => MessageSheetReader.Read(Sheet.Replace("gzmsgj", "other")));
            var twice = Sheet.Replace("\"records\": [", "\"records\": [ { \"label\": \"greeting\", \"attrs\": {}, \"texts\": [] },");
            Assert.Throws<System.ArgumentException>(() => MessageSheetReader.Read(twice));
        }
    }
}

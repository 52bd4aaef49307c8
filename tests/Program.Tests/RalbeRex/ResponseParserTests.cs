using System.Globalization;
using System.Threading;
using RalbeRex;
using Xunit;

namespace Program.Tests.RalbeRexTests
{
    public class ResponseParserTests
    {
        [Fact]
        public void ProcessXML_keeps_only_the_fields_sent_and_nothing_from_broken_text()
        {
            ResponseParser parser = new ResponseParser();

            Assert.Equal(new[] { "status" }, parser.ProcessXML("<resp><status>SUCCESS</status></resp>").Keys);
            Assert.Empty(parser.ProcessXML("Internal error"));
            Assert.Empty(parser.ProcessCapabilitiesXML("<resp><status>SUCCESS</status></resp>"));
        }

        [Fact]
        public void ResponseXmlParser_leaves_missing_parts_empty()
        {
            Assert.Null(new ResponseXmlParser<Avatars>().Process("<resp/>").AvatarList);
            Assert.Null(new ResponseXmlParser<Avatars>().Process("not xml").AvatarList);
            Assert.Null(new ResponseXmlParser<Avatars>().Process("<resp><item><id>a</id></item></resp>").AvatarList[0].Files);
        }

        [Fact]
        public void A_logo_zoom_is_read_with_a_point_whatever_the_culture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                OrgSetting setting = new ResponseParser().ProcessOrgSettingXML("<resp><org_setting><logos><logo><id>3</id><zoom>1.5</zoom></logo></logos></org_setting></resp>");

                Assert.Equal(1.5, Assert.Single(setting.OrgLogos).Zoom);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

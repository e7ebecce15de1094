/*
 * Runs each parameter-file text through Config.LoadPar on the UI thread and checks either the tree
 * it built or its first error. Each case writes a temporary .par file and deletes it afterwards.
 * The expected string covers both outcomes: braces or an empty string mean a tree, which is
 * wrapped in the root "OPC UA Server {...}" before comparison. Any other expected string is an
 * error message that the result must start with, after "0 ".
 */
using System;
using System.IO;
using Xunit;

namespace CwOpcUaEndpoint.Tests
{
    /// <summary>
    /// The rules of a parameter file, through Config.LoadPar: the tree it builds or the error it returns.
    /// A text without a [server] section gets "[server] URL=u" in front.
    /// </summary>
    public class ReadChannelsTests
    {
        /// <summary>
        /// Tree cells read "channel or first..last: name type direction sampling", for example 5..8
        /// real input as "5..8: a vtLongReal dirInput 0"; a range 6..6 collapses to 6. In a
        /// monitored section a sampling_interval applies to the items after it until it is changed,
        /// and a new [monitored_items] section starts again at publishing and sampling 0. A
        /// monitored section with no items adds nothing to the tree.
        /// </summary>
        [Theory]
        [InlineData("[items]\n5..8,real,input=a\n6..6,shortreal,output=b", "Items 0 {5..8: a vtLongReal dirInput 0; 6: b vtReal dirOutput 0}")]
        [InlineData("[items]\n5...8,real,input=a", "Invalid channel definition:5...8")]
        [InlineData("[items]\n8..5,real,input=a", "Invalid channel range:8..5")]
        [InlineData("[items]\n5..y,real,input=a", "Invalid channel number")]
        [InlineData("[items]\nfive,real,input=a", "Invalid channel number")]
        [InlineData("[items]\n5,real=a", "Invalid key in parameter file section:items key:5,real")]
        [InlineData("[items]\n1,boolean,input=a\n2,shortint,input=b\n3,shortcard,input=c\n4,integer,input=d\n5,cardinal,input=e\n"
            + "6,longint,input=f\n7,longcard,input=g\n8,shortreal,input=h\n9,real,input=i\n10,string,input=j",
            "Items 0 {1: a vtBoolean dirInput 0; 2: b vtShortInt dirInput 0; 3: c vtShortCard dirInput 0; 4: d vtInteger dirInput 0; "
            + "5: e vtCardinal dirInput 0; 6: f vtLongInt dirInput 0; 7: g vtLongCard dirInput 0; 8: h vtReal dirInput 0; "
            + "9: i vtLongReal dirInput 0; 10: j vtDString dirInput 0}")]
        [InlineData("[items]\n1,float,input=a", "Invalid channel type in PAR file item:a")]
        [InlineData("[items]\n1,real,input=a\n2,real,output=b\n3,real,bidirect=c\n4,real,bidirectional=d",
            "Items 0 {1: a vtLongReal dirInput 0; 2: b vtLongReal dirOutput 0; 3: c vtLongReal dirBidirect 0; 4: d vtLongReal dirBidirect 0}")]
        [InlineData("[items]\n1,real,in=a", "Invalid channel direction in PAR file item:a")]
        [InlineData("[items]\npublishing_interval=500\n1,real,input=a", "Can not define publishing_interval in not monitored section")]
        [InlineData("[monitored_items]\n1,real,input=a\npublishing_interval=500", "Define publishing_interval before items definition")]
        [InlineData("[monitored_items]\npublishing_interval=fast", "Invalid parameter value publishing_interval = fast")]
        [InlineData("[monitored_items]\npublishing_interval=500\nsampling_interval=100", "")]
        [InlineData("[monitored_items]\npublishing_interval=500\nsampling_interval=100\n1,real,input=a\nsampling_interval=200\n2,real,input=b\n"
            + "[monitored_items]\n3,real,input=c",
            "Monitored Items 500 {1: a vtLongReal dirInput 100; 2: b vtLongReal dirInput 200}; Monitored Items 0 {3: c vtLongReal dirInput 0}")]
        [InlineData("[items]\nsampling_interval=100\n1,real,input=a", "Can not define sampling_interval in not monitored section")]
        [InlineData("[monitored_items]\nsampling_interval=often", "Invalid parameter value sampling_interval = often")]
        [InlineData("[items]\n1,real,input=a", "Parameter file: missing section [server]")]
        [InlineData("[server]\nuser_name=operator\n", "Parameter file: missing parameter URL in section server")]
        [InlineData("[server]\nURL=u\n[server]\nURL=v\n", "Parameter file: only one section [server] allowed")]
        public void LoadParTakesTheGoodFormsAndNamesTheFirstBadOne(string par, string expected)
        {
            // A fresh file name for each case, so no case reads another's file.
            string path = Path.Combine(Path.GetTempPath(), "cwopcua-" + Guid.NewGuid().ToString("N") + ".par");
            // The [server] prefix is left out when the case tests the server section itself,
            // through its text or its expected error.
            File.WriteAllText(path, (par.Contains("[server]") || expected.Contains("[server]") ? "" : "[server]\nURL=u\n") + par);
            try
            {
                // Config is a form, so it is built and used on the UI thread and only the result
                // string leaves it.
                string result = UiThread.Instance.Run(() =>
                {
                    using (var form = new Config("", null, 1033))
                    {
                        string error;
                        int loaded = form.LoadPar(path, out error);
                        // LoadPar returns 1 on success; on failure the error text is reported
                        // after "0 ".
                        return loaded == 1 ? ConfigTests.Tree(form) : "0 " + error;
                    }
                });
                // For an empty expected tree, "OPC UA Server {}" becomes "OPC UA Server" through
                // the Replace. Errors are compared by prefix, so the message may go on past the
                // expected text.
                if (expected.Contains("{") || expected == "")
                    Assert.Equal(("OPC UA Server {" + expected + "}").Replace(" {}", ""), result);
                else
                    Assert.StartsWith("0 " + expected, result);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

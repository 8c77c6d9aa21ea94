using System;
using System.IO;
using Xunit;

namespace MelreLia
{
    public class DirectoriesTests
    {
        [Fact]
        public void CopyVelocityTweak_copies_into_the_users_application_data()
        {
            using (var run = new RunFolder())
            {
                string tweakFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimWay", "SWGolf");
                if (Directory.Exists(tweakFolder))
                {
                    Directory.Delete(tweakFolder, true);
                }
                Assert.False((bool)RunFolder.Call(typeof(Directories), "CopyVelocityTweak"));
                Assert.Contains("error on copy", run.Log);

                run.Make(RunFolder.Baseline + "velocity_tweak/tweak_gx_v2.xml", "tweak");
                Assert.True((bool)RunFolder.Call(typeof(Directories), "CopyVelocityTweak"));
                Assert.Equal("tweak", File.ReadAllText(Path.Combine(tweakFolder, "tweak_gx_v2.xml")));
            }
        }
    }
}

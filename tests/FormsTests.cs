/*
 * Two tests drive form controls directly, with no main form. The first loads an OCFenuBar from a
 * temporary menu XML file, feeds it function keys and collects the action strings it raises. The
 * second types text into one browser's input line and confirms it on a focused, repeated Input of
 * a second browser page. Cnc.Param is global state, so the stored value is checked there as well
 * as on the page.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Xunit;

public class FormsTests
{
    [Fact]
    public void FenuKeyFollowsLinkAndFiresActionString()
    {
        string f = Path.GetTempFileName();
        File.WriteAllText(f, "<Fenu><Menu Name='main'><Button Name='Run' Pos='2' Action='ShowMenuRun;X' Link='RunMenu'/></Menu>"
            + "<Menu Name='RunMenu'><Button Name='Back' Action='FenuLinkTo_..'/></Menu></Fenu>");
        var bar = new OCFenuBar { NumOfButton = 8, FenuXML = f };
        var acts = new List<string>();
        bar.DoAction += (s, e) => acts.Add(e.Action);
        // F1 has no button in the main menu, so nothing is raised. F2 hits the Run button at Pos
        // 2, which fires its action and follows its Link to RunMenu.
        bar.SendKeyDown(Keys.F1);
        bar.SendKeyDown(Keys.F2);
        Assert.Equal(new[] { "ShowMenuRun;X" }, acts);
        Assert.Equal("RunMenu", bar.ActiveFenu);
        // With main.Run disabled and the bar linked back to the parent menu, F2 must add no second
        // action to acts.
        bar.Button["main.Run"].Enabled = false;
        bar.LinkTo("..");
        bar.SendKeyDown(Keys.F2);
        Assert.Single(acts);
    }

    [Fact]
    public void InputLineGoesIntoFocusedInputWithinRangeAndToItsStorage()
    {
        using (var bg = new OCBrowser())
        {
            bg.LoadXML("<Screen><InputLine Name='Inl_Inputbox'/></Screen>");
            var page = new OCBrowser();
            page.LoadXML("<Screen Name='P'><Grid Name='G' Repeat='2'><Input Name='Inp' InputRange='0~100' InputStorage='P19990'/></Grid></Screen>");
            var errors = new List<string>();
            page.OnErrorMessage += (s, e) => errors.Add(e.ComponentName);
            Cnc.Param[19990] = 7;
            page.SetFocusTo("G.Inp[2]");
            // 250 lies outside InputRange 0~100, so G.Inp[2] reports an error and P19990 keeps the
            // 7 set above.
            bg.ComponentProperty["Inl_Inputbox.Value"] = "250";
            page.ProcessKeyInFinish();
            Assert.Equal(new[] { "G.Inp[2]" }, errors);
            Assert.Equal(7, Cnc.Param[19990]);
            bg.ComponentProperty["Inl_Inputbox.Value"] = "42";
            page.ProcessKeyInFinish();
            Assert.Equal(42, Cnc.Param[19990]);
            Assert.Equal(42, page.ComponentValue["G.Inp[2]"]);
            Assert.Equal("", bg.ComponentProperty["Inl_Inputbox.Value"]);
        }
    }
}

/*
 * Drives the position report page end to end through Site and checks its HTML, the export files it
 * writes, its database rows and the SPAN script it produces. xUnit builds a new instance for every
 * test, so the constructor reseeds the database, empties the FTP folder and loads the page before
 * each test. Each test then posts the form and reads results back through LastExport, Accounts and
 * Site.Sql. Zip creates the dated exchange archives that the page picks from.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using Xunit;

public class ReportTests
{
    static readonly string Ftp = Path.Combine(Site.Root, "var", "ftp");
    static readonly string Summary = Path.Combine(Site.Root, "var", "span", "summary.txt");
    readonly Site site = Site.SignedIn();

    public ReportTests()
    {
        // The mariadb client's source command reloads seed.sql, so every test starts from the same
        // rows.
        Site.Sql("source " + Path.Combine(Site.Root, "tests", "seed.sql"));
        // Archives left behind by earlier tests are removed, so the page sees only the files the
        // current test writes with Zip.
        foreach (string file in Directory.GetFiles(Ftp)) File.Delete(file);
        // Post builds its form from Page, so the report has to be loaded first.
        site.Get();
    }

    /// <summary>
    /// If no BtnExport tag is found, the match value is empty, so the method returns true.
    /// </summary>
    static bool ExportEnabled(string page) => !Regex.Match(page, "<input[^>]*name=\"BtnExport\"[^>]*>").Value.Contains("disabled");

    /// <summary>The last recorded export's name, and the positions file it names.</summary>
    static (string Name, string Text) LastExport()
    {
        // The row with the highest ef_id is the newest export.
        string name = Site.Sql("select ef_name from tbl_trans_exportfiles order by ef_id desc limit 1");
        return (name, File.ReadAllText(Path.Combine(Site.Root, "src", "ExportFiles", "FOPositionXML", name + ".xml")));
    }

    /// <summary>
    /// Returns the accounts in document order, for example "CL01,CL02,CL03".
    /// </summary>
    static string Accounts(string positions) => string.Join(",", Regex.Matches(positions, "<acct>(\\w+)</acct>").Select(m => m.Groups[1].Value));

    [Fact]
    public void OpeningTheReportShowsTodayWithExportDisabled()
    {
        Assert.Equal(DateTime.Today.ToString("dd-MM-yyyy"), Regex.Match(site.Page, "name=\"dtDate\" value=\"([^\"]*)\"").Groups[1].Value);
        Assert.False(ExportEnabled(site.Page));
        // A new Site that has not signed in gets a page that calls SignOff().
        Assert.Contains("SignOff();", new Site().Get());
        Assert.DoesNotContain("SignOff();", site.Page);
    }

    [Fact]
    public void CallbackTurnsPickedItemsIntoIds()
    {
        // Each client item "CL01-A;Ann" becomes the quoted code 'CL01', while branch items
        // "3;East" become the bare id 3.
        Assert.Equal("0|Clients~'CL01','CL02'", site.Post("__CALLBACKID=__Page", "__CALLBACKPARAM=Clients~CL01-A;Ann,CL02-B;Bob"));
        Assert.Equal("0|Branch~3,4", site.Post("__CALLBACKID=__Page", "__CALLBACKPARAM=Branch~3;East,4;West"));
    }

    [Fact]
    public void GroupModeListsEachGroupTypeOnce()
    {
        site.Post("ddlGroup=1", "btnhide=hide");
        var options = Regex.Matches(site.Page, "<option[^>]*value=\"([^\"]*)\">([^<]*)</option>").Select(m => m.Groups[2].Value).ToList();
        // The first three options are compared in page order and the rest are sorted first, so the
        // order of the group types doesn't matter, but each one must appear exactly once.
        Assert.Equal(new[] { "Branch", "Group", "Select GroupType", "Dealer", "Empty", "Family" }, options.Take(3).Concat(options.Skip(3).Order()));
    }

    [Fact]
    public void GenerateWritesAndRecordsThePositionsOfTheUsersBranches()
    {
        site.Post("btnGenerate=Generate");
        var (name, text) = LastExport();
        // The trailing number counts the batch, so the second Generate below ends in _2.
        Assert.Equal("FOPOS_" + DateTime.Today.ToString("yyyyMMdd") + "_1", name);
        Assert.Equal("<?xml version=\"1.0\"?>\n<posFile><created>" + DateTime.Today.ToString("yyyyMMdd") + "</created><firm>COR0001</firm>\n"
            + "<portfolio><acct>CL01</acct>\n"
            + "<npe><pfCode>BANKNIFTY</pfCode><type>CE</type><exp>20261231</exp><k>52000.00</k><net>0</net></npe>\n"
            + "<npe><pfCode>NIFTY</pfCode><type>FUT</type><exp>20261231</exp><k>0.00</k><net>10</net></npe>\n</portfolio>\n"
            + "<portfolio><acct>CL02</acct>\n<npe><pfCode>NIFTY</pfCode><type>FUT</type><exp>20261231</exp><k>0.00</k><net>-5</net></npe>\n</portfolio>\n"
            + "<portfolio><acct>CL03</acct>\n<npe><pfCode>NIFTY</pfCode><type>PE</type><exp>20261231</exp><k>24000.00</k><net>4</net></npe>\n</portfolio>\n"
            + "</posFile>\n", text);
        // With -N, Sql returns the columns separated by tabs and without a header.
        Assert.Equal("1\tFO Position XML\t1\t1\tExportFiles/FOPositionXML/" + name,
            Site.Sql("select ef_segid, ef_type, ef_userid, ef_batch, ef_path from tbl_trans_exportfiles"));
        site.Post("btnGenerate=Generate");
        Assert.EndsWith("_2", LastExport().Name);
    }

    [Theory]
    [InlineData("CL04", "ddlGroup=1", "ddlgrouptype=Dealer")]
    [InlineData("CL01,CL04", "ddlGroup=1", "group=rdddlgrouptypeSelected", "HiddenField_Group=1,3")]
    [InlineData("CL03,CL04", "branch=rdbranchSelected", "HiddenField_Branch=2,3x")]
    [InlineData("CL02", "client=rdbClientSelected", "HiddenField_Client='CL02'")]
    public void GenerateTakesTheClientsChosenEachWay(string accounts, params string[] choice)
    {
        // Switches the page into group mode before the post that carries the choice.
        site.Post("ddlGroup=1", "btnhide=hide");
        site.Post(choice.Append("btnGenerate=Generate").ToArray());
        Assert.Equal(accounts, Accounts(LastExport().Text));
    }

    [Fact]
    public void GenerateWithNoClientsSaysNoRecord()
    {
        site.Post("ddlGroup=1", "btnhide=hide");
        Assert.Contains("NORECORD(1);", site.Post("ddlGroup=1", "ddlgrouptype=Empty", "btnGenerate=Generate"));
        // No row is recorded, so the query gives an empty string.
        Assert.Equal("", Site.Sql("select ef_name from tbl_trans_exportfiles"));
    }

    [Fact]
    public void OpenPositionsOnlyDropsZeroPositions()
    {
        site.Post("CheckBox1=on", "btnGenerate=Generate");
        string text = LastExport().Text;
        Assert.DoesNotContain("BANKNIFTY", text);
        Assert.Equal("CL01,CL02,CL03", Accounts(text));
    }

    /// <summary>
    /// Writes an archive holding one .spn entry with the given NIFTY scan rate and sets its
    /// modification time, so a test controls which file is newest.
    /// </summary>
    static void Zip(string name, DateTime modified, string scanRate)
    {
        string path = Path.Combine(Ftp, name + ".zip");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry(name + ".spn").Open()))
            writer.Write("<spanFile><pf><pfCode>NIFTY</pfCode><scanRate>" + scanRate + "</scanRate></pf></spanFile>");
        File.SetLastWriteTime(path, modified);
    }

    [Fact]
    public void GenerateRunsSpanOnTheNewestExchangeFileAndExportDownloadsTheSummary()
    {
        string today = "nsccl." + DateTime.Today.ToString("yyyyMMdd"), yesterday = "nsccl." + DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
        // Yesterday's file is the newest of all but has the wrong date, and among today's files
        // i2, one hour old, is newer than i1 and i3, so only i2 should be unzipped.
        Zip(yesterday + ".s", DateTime.Now, "1");
        Zip(today + ".i1", DateTime.Now.AddHours(-2), "1000");
        Zip(today + ".i2", DateTime.Now.AddHours(-1), "1200");
        Zip(today + ".i3", DateTime.Now.AddHours(-3), "1");
        string page = site.Post("btnGenerate=Generate");

        Assert.Contains("Summary File generated Successfully", page);
        Assert.True(ExportEnabled(page));
        Assert.Equal(new[] { today + ".i2.spn" }, Directory.GetFiles(Path.Combine(Site.Root, "var", "unzip")).Select(Path.GetFileName));
        Assert.Equal(new[] { "Load " + Path.Combine(Site.Root, "var", "unzip", today + ".i2.spn"),
            "Load " + Path.Combine(Site.Root, "src", "ExportFiles", "FOPositionXML", LastExport().Name + ".xml"),
            "Calc", "SaveCalcSummary ../var/span/summary.txt" }, File.ReadAllLines(Path.Combine(Site.Root, "var", "span", "script.txt")));
        // The expected margins equal the absolute NIFTY net times i2's scan rate of 1200: 10 gives
        // 12000, -5 gives 6000 and 4 gives 4800.
        Assert.Equal("Account,Margin\nCL01,12000.00\nCL02,6000.00\nCL03,4800.00\n", site.Post("BtnExport=Export"));
    }

    [Fact]
    public void ExportWithoutSummarySaysNoFile()
    {
        File.Delete(Summary);
        Assert.Contains("Error('No File Exist to Download ');", site.Post("BtnExport=Export"));
    }

    [Fact]
    public void GenerateWithNoDatedExchangeFileSaysSo()
    {
        // An archive name without a date does not count as an updated file.
        Zip("nsccl.latest", DateTime.Now, "1");
        Assert.Contains("Error('Not Able to get Updated file ');", site.Post("btnGenerate=Generate"));
    }
}

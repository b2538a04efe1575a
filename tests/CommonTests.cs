/*
 * Checks shared building blocks: the expression engine that runs rule scripts against items, the
 * localization lookup, the loading of conversion rules with an override file merged in, and the
 * licence manager's answers when no licence loads. Each test builds its inputs in memory or in a
 * fresh temporary folder and asserts only on returned values.
 */
using System;
using System.IO;
using VALRABEX.Common;
using VALRABEX.Common.License;
using VALRABEX.Common.Locale;
using VALRABEX.Common.Model;
using VALRABEX.Common.Sync;
using Xunit;

[Collection("Product")]
public class CommonTests
{
    [Fact]
    public void RuleScriptIsEvaluatedFromTheSourceItem()
    {
        DataItem src = new DataItem(null, "1", DateTime.Now);
        src["first_name"] = "Ann";
        src["last_name"] = "Lee";
        // Evaluate takes the script, the source item, a second item and a string. The script reads
        // the source's fields through src, and its return value becomes the result: the two names
        // joined by a space.
        object value = ExpressionEngine.Evaluate("return src[\"first_name\"] + \" \" + src[\"last_name\"];", src, new DataItem(null, "2", DateTime.Now), "");
        Assert.Equal("Ann Lee", value);
    }

    [Fact]
    public void RuleScriptWithASyntaxErrorNamesTheLine()
    {
        DataItem item = new DataItem(null, "1", DateTime.Now);
        // The script breaks off after the plus sign and cannot compile. The engine reports this as
        // an ApplicationException whose message carries a line marker.
        ApplicationException e = Assert.Throws<ApplicationException>(() => ExpressionEngine.Evaluate("return src[\"a\" +;", item, item, ""));
        Assert.Contains("Ln:", e.Message);
    }

    [Fact]
    public void LocResolvesShippedKeysAndPassesPlainText()
    {
        // A key starting with $ is looked up among the shipped values, while text without it comes
        // back unchanged.
        Assert.Equal("VALRABEX.Sync.Sugar.SugarCrmBackendFactory, VALRABEX.Sync.Sugar", Loc.S("$crmBackendFactory"));
        Assert.Equal("plain text", Loc.S("plain text"));
        LocState ls = new LocState();
        ls.DefineValue("ServiceId", "S1");
        // Values can embed other values: the settings folder path includes the service id defined
        // on this LocState.
        Assert.Contains("S1", ls.S("$globalSettingsFolder"));
    }

    [Fact]
    public void ConversionInfoMergesTheOverrideForATemplate()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        // Both files share this opening, so their rule sets carry the same module, description and
        // action keys and are merged into one.
        string head = "<ConversionInfo xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ConversionRules ForModule=\"Contacts\" Description=\"Sugar2Exchange\" Action=\"T1\">";
        File.WriteAllText(Path.Combine(dir, "ExchangeConversionInfo.xml"), head
            + "<FieldRule Name=\"GivenName\"><rule xsi:type=\"CopyRule\" Src=\"first_name\" /></FieldRule>"
            + "<FieldRule Name=\"Surname\"><rule xsi:type=\"CopyRule\" Src=\"last_name\" /></FieldRule></ConversionRules></ConversionInfo>");
        File.WriteAllText(Path.Combine(dir, "ExchangeConversionInfo.site.xml"), head
            + "<FieldRule Name=\"Surname\"><rule xsi:type=\"CopyRule\" Src=\"name\" /></FieldRule>"
            + "<FieldRule Name=\"JobTitle\"><rule xsi:type=\"CopyRule\" Src=\"title\" /></FieldRule></ConversionRules></ConversionInfo>");

        // Loads the base file from dir, then each file in the listed folders that matches the
        // pattern as an override. Worked result: GivenName and Surname come from the base,
        // Surname's rule is replaced by the override's copy of name, and JobTitle is appended
        // last.
        ConversionInfo ci = ConversionInfo.Init(null, dir, "ExchangeConversionInfo.xml", new[] { dir }, "ExchangeConversionInfo.*.xml");

        // The indexer takes two module names, a description and an action. Asking with action T2
        // finds no rule set, and the result is null rather than an exception.
        ConversionRules rules = ci["Contacts", "Contacts", "Sugar2Exchange", "T1"];
        Assert.Equal(new[] { "GivenName", "Surname", "JobTitle" }, Array.ConvertAll(rules.forFields, f => f.name));
        Assert.Equal("name", ((CopyRule)rules["Surname"].rule).srcField);
        Assert.Null(ci["Contacts", "Contacts", "Sugar2Exchange", "T2"]);
    }

    [Fact]
    public void LicenceManagerReportsTheSyncFeatureMissing()
    {
        // Constructed with an empty string, the manager loads no valid licence. Every check below
        // therefore gives the no-licence answer: load fails with a message, Sync is missing, and
        // zero days remain.
        GMLicenseManager lm = new GMLicenseManager("");
        Assert.False(lm.LoadLicenses(false));
        Assert.Contains("No valid licence", lm.LastLoadMessages);
        Assert.True(lm.IsFeatureMissing(ProductFeature.Sync, "crm", "user", "url", "mail"));
        Assert.Equal(0, lm.GetDaysToExpire("crm", "user", "url", "mail"));
    }
}

/*
 * Tests the Get-Web, New-Web, Remove-Web and Get-Site cmdlets end to end through PowerShell
 * scripts. One runspace, opened at first use of the class, has the cmdlet assembly imported and is
 * shared by every test, so webs one test adds or removes stay in the farm for the tests after it.
 * Each test runs a script through Run and asserts on the URLs written as strings, or on the error
 * messages.
 */
namespace Community.SharePoint.Commands.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using Xunit;

    /// <summary>
    /// Runs the cmdlets in a runspace of their own on the example farm, stubs/farm.txt. The farm is read once,
    /// so each test that changes it does so on webs of its own, under http://intranet/it.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Static, so the module is imported once and every test sees the same farm state.
        /// </summary>
        private static readonly Runspace _runspace = OpenRunspace();

        private static Runspace OpenRunspace()
        {
            // Must come before any cmdlet runs, because the farm reads the variable only on its
            // first use.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", Path.Combine(AppContext.BaseDirectory, "farm.txt"));
            InitialSessionState state = InitialSessionState.CreateDefault2();
            state.ImportPSModule(typeof(GetWebCommand).Assembly.Location);
            Runspace runspace = RunspaceFactory.CreateRunspace(state);
            runspace.Open();
            return runspace;
        }

        /// <summary>
        /// Output drops nulls and turns each object into its string; errors come back as the
        /// exception messages of this shell's own error stream.
        /// </summary>
        private static (List<string> Output, List<string> Errors) Run(string script)
        {
            using (PowerShell shell = PowerShell.Create())
            {
                // Reusing the one runspace keeps the imported module and the farm shared across
                // calls.
                shell.Runspace = _runspace;
                List<string> output = shell.AddScript(script).Invoke().Where(o => o != null).Select(o => o.ToString()).ToList();
                return (output, shell.Streams.Error.Select(e => e.Exception.Message).ToList());
            }
        }

        [Fact]
        public void GetWebListsEveryWebOfTheFarm()
        {
            List<string> urls = Run("(Get-Web).Url").Output;

            // Every URL written must be a line of farm.txt, and the next line checks that no web
            // is written twice.
            Assert.Superset(new HashSet<string>(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "farm.txt"))), new HashSet<string>(urls));
            Assert.Equal(urls.Count, urls.Distinct().Count());
        }

        [Fact]
        public void GetWebWithWildcardGivesEveryMatchingWeb()
        {
            // The uppercase pattern still matches the lowercase URLs, so wildcard matching ignores
            // case.
            Assert.Equal(
                new[] { "http://intranet/sites/archive", "http://intranet/sites/projects", "http://intranet/sites/projects/alpha", "http://intranet/sites/projects/alpha/specs" },
                Run("(Get-Web 'HTTP://Intranet/sites/*').Url").Output);
        }

        [Fact]
        public void GetWebRecurseAddsEverySubweb()
        {
            string[] expected = { "http://intranet/sites/projects", "http://intranet/sites/projects/alpha", "http://intranet/sites/projects/alpha/specs" };

            Assert.Equal(expected, Run("(Get-Web http://intranet/sites/projects -Recurse).Url").Output);
            Assert.Equal(expected, Run("(Get-Web http://intranet/sites/projects | Get-Web -Recurse).Url").Output);
        }

        [Fact]
        public void NewWebReturnsTheNewWebAndGetWebFindsIt()
        {
            // The trailing slash given to New-Web is not in the URL that comes back.
            Assert.Equal(new[] { "http://intranet/it/new|Team" }, Run("$web = New-Web http://intranet/it/new/ -Title Team; $web.Url + '|' + $web.Title").Output);
            Assert.Equal(new[] { "http://intranet/it/new" }, Run("(Get-Web http://intranet/it/new).Url").Output);
        }

        [Fact]
        public void RemoveWebDeletesTheWebAndWithRecurseItsSubwebs()
        {
            Run("New-Web http://intranet/it/old; New-Web http://intranet/it/old/sub; New-Web http://intranet/it/old/sub/leaf");

            // -WhatIf must leave all three webs in place, as the count of three below checks.
            Run("Remove-Web http://intranet/it/old -Recurse -WhatIf -Force");
            Assert.Equal(3, Run("(Get-Web 'http://intranet/it/old*').Url").Output.Count);

            // -Confirm:$false runs the deletion without a prompt, and it must raise no error.
            Assert.Empty(Run("Remove-Web http://intranet/it/old -Recurse -Confirm:$false").Errors);
            Assert.Empty(Run("(Get-Web 'http://intranet/it/old*').Url").Output);
        }

        [Fact]
        public void RemoveWebDeletesPipedWebs()
        {
            Run("New-Web http://intranet/it/piped1; New-Web http://intranet/it/piped2");

            Assert.Empty(Run("Get-Web 'http://intranet/it/piped*' | Remove-Web -Confirm:$false").Errors);
            Assert.Empty(Run("(Get-Web 'http://intranet/it/piped*').Url").Output);
        }

        [Fact]
        public void RemoveWebRefusesRootWebsAndWebsWithSubwebs()
        {
            List<string> errors = Run("Remove-Web http://intranet/sites/archive, http://intranet/hr -Confirm:$false").Errors;

            // One error for each URL, in the order given: archive is refused for its subwebs, hr
            // as a root web.
            Assert.Collection(errors, e => Assert.StartsWith("Cannot delete web with children webs.", e), e => Assert.StartsWith("Cannot delete root web.", e));
            Assert.Equal(2, Run("(Get-Web 'http://intranet/sites/archive', 'http://intranet/hr').Url").Output.Count);
        }

        [Fact]
        public void GetSiteListsEverySiteCollectionAndTheOneHoldingAWeb()
        {
            // Only root webs count as site collections, and the extranet one keeps its port.
            Assert.Equal(new[] { "http://intranet", "http://intranet/sites/archive", "http://intranet/sites/projects", "http://extranet:8080" }, Run("(Get-Site).Url").Output);
            // Piping a site collection into Get-Site gives that same one back, here the one
            // holding the deepest web.
            Assert.Equal(new[] { "http://intranet/sites/projects" }, Run("(Get-Site http://intranet/sites/projects/alpha/specs | Get-Site).Url").Output);
        }

        [Fact]
        public void GetSiteWithWildcardGivesEveryMatchingSiteCollection()
        {
            Assert.Equal(new[] { "http://intranet/sites/archive", "http://intranet/sites/projects" }, Run("(Get-Site 'http://intranet/sites/*').Url").Output);
        }
    }
}

/*
 * Checks each TFSMailer query against a small in-memory server that the constructor builds afresh;
 * xUnit runs the constructor for every test, so a test that adds a project or group changes only
 * its own copy. The data is shaped to hit edge cases: alice sits in two Alpha groups, Readers has
 * no members, bob and bob2 share the display name Bob, and Contributors exists in both projects.
 * Workspaces on this host and on another machine exercise the host and owner filter.
 */
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using TFSMailer.Classes;
using Xunit;

namespace TFSMailer.Tests
{
	public class CommitInfoTests
	{
		private const string Alpha = "vstfs:///Classification/TeamProject/1";
		private const string Beta = "vstfs:///Classification/TeamProject/2";
		private readonly TeamFoundationServer tfs = new TeamFoundationServer();
		private readonly VersionControlServer vcs;

		public CommitInfoTests()
		{
			tfs.AuthenticatedUser = "alice";
			tfs.Projects.Add(new ProjectInfo { Name = "Alpha", Uri = Alpha });
			tfs.Projects.Add(new ProjectInfo { Name = "Beta", Uri = Beta });
			tfs.Identities.Add(new Identity { Sid = "S-alice", AccountName = "alice", DisplayName = "Alice" });
			tfs.Identities.Add(new Identity { Sid = "S-bob", AccountName = "bob", DisplayName = "Bob" });
			// bob2 shares the display name Bob with bob, so only results keyed by SID can hold
			// both.
			tfs.Identities.Add(new Identity { Sid = "S-bob2", AccountName = "bob2", DisplayName = "Bob" });
			tfs.Identities.Add(new Identity { Sid = "G-dev", DisplayName = "Contributors", Domain = Alpha, Members = new[] { "S-alice", "S-bob" } });
			tfs.Identities.Add(new Identity { Sid = "G-admin", DisplayName = "Admins", Domain = Alpha, Members = new[] { "S-alice" } });
			// Readers is left with null Members, which makes it the empty group that GetUsersList
			// must skip.
			tfs.Identities.Add(new Identity { Sid = "G-read", DisplayName = "Readers", Domain = Alpha });
			tfs.Identities.Add(new Identity { Sid = "G-dev2", DisplayName = "Contributors", Domain = Beta, Members = new[] { "S-bob2" } });
			// Dns.GetHostName puts mine and bobs on this machine; of the two, only mine belongs to
			// alice, the authenticated user.
			tfs.Workspaces.Add(new Workspace { Name = "mine", OwnerName = "alice", Computer = Dns.GetHostName() });
			tfs.Workspaces.Add(new Workspace { Name = "elsewhere", OwnerName = "alice", Computer = "OTHER-PC" });
			tfs.Workspaces.Add(new Workspace { Name = "bobs", OwnerName = "bob", Computer = Dns.GetHostName() });
			tfs.BuildDefinitions.Add(new BuildDefinition { TeamProject = "Alpha", Name = "Nightly" });
			tfs.BuildDefinitions.Add(new BuildDefinition { TeamProject = "Beta", Name = "CI" });
			vcs = (VersionControlServer)tfs.GetService(typeof(VersionControlServer));
		}

		[Fact]
		public void GetWorkspacesKeepsOnlyOwnWorkspacesOnThisHost()
		{
			Assert.Equal(new[] { "mine" }, TFSWorkspace.GetWorkspaces(vcs).Select(w => w.Name));
		}

		[Fact]
		public void GetListAllProjectsGivesEveryProject()
		{
			Assert.Equal(new[] { "Alpha", "Beta" }, Projects.GetListAllProjects(tfs).Select(p => p.Name));
		}

		[Fact]
		public void GetAllTeamProjectsGivesTheTeamProjects()
		{
			Assert.Equal(new[] { Alpha, Beta }, Projects.GetAllTeamProjects(vcs, false).Select(p => p.ArtifactUri.AbsoluteUri));
		}

		[Fact]
		public void GetAllTeamProjectsWithRefreshShowsAProjectAddedSince()
		{
			// The first call, without refresh, fills the cached list with two projects; the
			// refreshed call must then read the added Gamma and give three.
			Projects.GetAllTeamProjects(vcs, false);
			tfs.Projects.Add(new ProjectInfo { Name = "Gamma", Uri = "vstfs:///Classification/TeamProject/3" });
			Assert.Equal(3, Projects.GetAllTeamProjects(vcs, true).Length);
		}

		[Fact]
		public void GetGroupsInTeamProjectGivesItsApplicationGroups()
		{
			var groups = new Projects().GetGroupsInTeamProject(tfs, vcs.GetTeamProject("Alpha"));
			Assert.Equal(new[] { "Contributors", "Admins", "Readers" }, groups.Select(g => g.DisplayName));
		}

		[Fact]
		public void ReadIdentitiesGivesAGroupWithItsMembers()
		{
			// Only the Sid is given here; the members come from the group stored on the server.
			var group = new Projects().ReadIdentities(tfs, new Identity { Sid = "G-dev" }).Single();
			Assert.Equal(new[] { "S-alice", "S-bob" }, group.Members);
		}

		[Fact]
		public void ReadIdentityGivesOneIdentityBySid()
		{
			Assert.Equal("Bob", new Projects().ReadIdentity(tfs, "S-bob").DisplayName);
		}

		[Fact]
		public void GetBuildDefinitionsGivesTheProjectsOwn()
		{
			Assert.Equal(new[] { "Nightly" }, new Build().GetBuildDefinitions("Alpha", tfs).Select(d => d.Name));
		}

		[Fact]
		public void GetUsersListKeepsAUserInTwoGroupsOnceAndSkipsAnEmptyGroup()
		{
			// Alice is in Contributors and Admins yet is listed once, Readers adds nobody, and
			// bob2 belongs to Beta only, which leaves Alice and Bob.
			Assert.Equal(new[] { "Alice", "Bob" }, Users.GetUsersList(tfs, vcs, "Alpha").Keys);
		}

		[Fact]
		public void GetUsersInProjectRoleFiltersByGroupNameOrTakesAllForEmpty()
		{
			Assert.Equal(new[] { "Alice" }, Users.GetUsersInProjectRole(tfs, vcs, "Alpha", "Admins").Keys);
			Assert.Equal(new[] { "Alice", "Bob" }, Users.GetUsersInProjectRole(tfs, vcs, "Alpha", "").Keys);
		}

		[Fact]
		public void GetAllUsersInProjectRoleKeysBySidAcrossProjects()
		{
			// The keys follow the SIDs from Alpha's and then Beta's Contributors, so bob and bob2
			// stay apart although both display as Bob.
			Assert.Equal(new[] { "S-alice", "S-bob", "S-bob2" }, Users.GetAllUsersInProjectRole(tfs, vcs, "Contributors").Keys);
		}

		[Fact]
		public void GetGroupsInProjectKeysByDisplayNameAndGivesNullForNoProject()
		{
			Assert.Equal(new[] { "Contributors", "Admins", "Readers" }, Users.GetGroupsInProject(tfs, vcs, "Alpha").Keys);
			Assert.Null(Users.GetGroupsInProject(tfs, vcs, ""));
		}

		[Fact]
		public void GetGroupsInProjectKeepsTheFirstGroupOfADisplayName()
		{
			tfs.Identities.Add(new Identity { Sid = "G-dev3", DisplayName = "Contributors", Domain = Alpha });
			// G-dev3 is added after G-dev under the same name; the lookup still gives G-dev, so a
			// later duplicate neither replaces the first nor throws.
			Assert.Equal("G-dev", Users.GetGroupsInProject(tfs, vcs, "Alpha")["Contributors"].Sid);
		}

		[Fact]
		public void GetUserInfoReadsByAccountNameOrGivesNull()
		{
			Assert.Equal("S-bob", Users.GetUserInfo(tfs, "bob").Sid);
			Assert.Null(Users.GetUserInfo(tfs, "nobody"));
		}
	}
}

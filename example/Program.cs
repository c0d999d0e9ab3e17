/*
 * Fills an in-memory Team Foundation server with two projects, three users, three project groups,
 * three workspaces and two build definitions. It then runs the TFSMailer queries against that
 * server and prints each result as one numbered, comma-separated line. The server object answers
 * the group, project and build queries. The version control object taken from it answers the
 * workspace and team-project queries, reading the same lists. The closing line shows two null
 * results: the groups for an empty project name and an unknown account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;
using TFSMailer.Classes;

namespace TFSMailer.Example
{
	public class Program
	{
		public static void Main()
		{
			// A small sample on the in-memory stand-in server from stubs/.
			const string web = "vstfs:///Classification/TeamProject/1";
			const string api = "vstfs:///Classification/TeamProject/2";
			var tfs = new TeamFoundationServer { AuthenticatedUser = "alice" };
			tfs.Projects.Add(new ProjectInfo { Name = "Web", Uri = web });
			tfs.Projects.Add(new ProjectInfo { Name = "Api", Uri = api });
			tfs.Identities.Add(new Identity { Sid = "S-1", AccountName = "alice", DisplayName = "Alice Smith" });
			tfs.Identities.Add(new Identity { Sid = "S-2", AccountName = "bob", DisplayName = "Bob Jones" });
			tfs.Identities.Add(new Identity { Sid = "S-3", AccountName = "carol", DisplayName = "Carol White" });
			// Members hold user SIDs, not names, so the fifth printout shows S-1, S-2; G-1 is also
			// Web's first group, which makes webGroups[0] below Web's Contributors.
			tfs.Identities.Add(new Identity { Sid = "G-1", DisplayName = "Contributors", Domain = web, Members = new[] { "S-1", "S-2" } });
			tfs.Identities.Add(new Identity { Sid = "G-2", DisplayName = "Project Administrators", Domain = web, Members = new[] { "S-1" } });
			tfs.Identities.Add(new Identity { Sid = "G-3", DisplayName = "Contributors", Domain = api, Members = new[] { "S-3" } });
			// Only alice-here is both owned by the authenticated user and on this machine, so it
			// is the one workspace the first query is expected to print.
			tfs.Workspaces.Add(new Workspace { Name = "alice-here", OwnerName = "alice", Computer = Dns.GetHostName() });
			tfs.Workspaces.Add(new Workspace { Name = "alice-laptop", OwnerName = "alice", Computer = "LAPTOP" });
			tfs.Workspaces.Add(new Workspace { Name = "bob-here", OwnerName = "bob", Computer = Dns.GetHostName() });
			tfs.BuildDefinitions.Add(new BuildDefinition { TeamProject = "Web", Name = "Web Nightly" });
			tfs.BuildDefinitions.Add(new BuildDefinition { TeamProject = "Api", Name = "Api CI" });
			var vcs = (VersionControlServer)tfs.GetService(typeof(VersionControlServer));

			var projects = new Projects();
			// Projects come back in the order they were added, so teamProjects[0] is Web.
			TeamProject[] teamProjects = Projects.GetAllTeamProjects(vcs, true);
			Identity[] webGroups = projects.GetGroupsInTeamProject(tfs, teamProjects[0]);
			Print("1. My workspaces on this host", TFSWorkspace.GetWorkspaces(vcs).Select(w => w.Name));
			Print("2. All projects", Projects.GetListAllProjects(tfs).Select(p => p.Name));
			Print("3. Team projects", teamProjects.Select(p => p.Name));
			Print("4. Groups in Web", webGroups.Select(g => g.DisplayName));
			Print("5. Members of Web's Contributors", projects.ReadIdentities(tfs, webGroups[0]).SelectMany(g => g.Members));
			Print("6. Identity S-2", new[] { projects.ReadIdentity(tfs, "S-2").DisplayName });
			Print("7. Build definitions in Api", new Build().GetBuildDefinitions("Api", tfs).Select(d => d.Name));
			Print("8. Users in Web", Users.GetUsersList(tfs, vcs, "Web").Keys);
			Print("9. Project Administrators in Web", Users.GetUsersInProjectRole(tfs, vcs, "Web", "Project Administrators").Keys);
			Print("10. Contributors in every project", Users.GetAllUsersInProjectRole(tfs, vcs, "Contributors").Values.Select(u => u.DisplayName));
			Print("11. Groups in Web by name", Users.GetGroupsInProject(tfs, vcs, "Web").Keys);
			Print("12. Account carol", new[] { Users.GetUserInfo(tfs, "carol").DisplayName });
			Console.WriteLine("Groups in an unnamed project are null: {0}; unknown account is null: {1}",
				Users.GetGroupsInProject(tfs, vcs, "") == null, Users.GetUserInfo(tfs, "nobody") == null);
		}

		/// <summary>
		/// An empty sequence prints the label and colon with nothing after them.
		/// </summary>
		private static void Print(string what, IEnumerable<string> names)
		{
			Console.WriteLine("{0}: {1}", what, string.Join(", ", names));
		}
	}
}

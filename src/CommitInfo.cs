/*
 * Wraps Team Foundation Server client services to look up workspaces, team projects, build
 * definitions, security groups and user identities. Each method is given a TeamFoundationServer or
 * VersionControlServer by its caller and fetches the service it needs on every call, so nothing is
 * kept between calls. The Users lookups all follow one path: resolve the team project, list its
 * application groups, read each group with expanded membership, then read each member SID one at a
 * time into a dictionary where the first entry for a key wins. GetAllUsersInProjectRole runs that
 * path for every project returned by Projects.GetAllTeamProjects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.Server;
using Workspace = Microsoft.TeamFoundation.VersionControl.Client.Workspace;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Build.Client;

namespace TFSMailer.Classes
{
	public class TFSWorkspace
	{
		/// <summary>
		/// Finds workspaces owned by the signed-in user on this machine, using the DNS host name as
		/// the computer filter and passing null so the workspace name does not narrow the query.
		/// </summary>
		public static Workspace[] GetWorkspaces(VersionControlServer sourcecontrol)
		{
			var computerName = Dns.GetHostName();

			return sourcecontrol.QueryWorkspaces(null, sourcecontrol.AuthenticatedUser, computerName);
		}

	}

	public class Projects
	{
		public Projects()
		{
		}
		/// <summary>
		/// Asks the server's common structure service for the project list on each call.
		/// </summary>
		public static ProjectInfo[] GetListAllProjects(TeamFoundationServer tfs)
		{
			var commonStructureService = (ICommonStructureService)tfs.GetService(typeof(ICommonStructureService));
			return commonStructureService.ListAllProjects();
		}
		public void GetGroupsInProject()
		{

		}
		/// <summary>
		/// The refresh flag is passed straight through to the version control server.
		/// </summary>
		public static TeamProject[] GetAllTeamProjects(VersionControlServer sourcecontrol, bool refresh)
		{
			return sourcecontrol.GetAllTeamProjects(refresh);
		}
		/// <summary>
		/// Groups are scoped to the project by passing the absolute form of its artifact URI.
		/// </summary>
		public Identity[] GetGroupsInTeamProject(TeamFoundationServer tfs, TeamProject teamProject)
		{
			var idService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
			return idService.ListApplicationGroups(teamProject.ArtifactUri.AbsoluteUri);
		}
		public Identity[] ReadIdentities(TeamFoundationServer tfs, Identity identity)
		{
			var idService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
			// Expanded membership is requested so that the returned identities carry their
			// members' SIDs in Members.
			return idService.ReadIdentities(SearchFactor.Sid, new[] { identity.Sid }, QueryMembership.Expanded);

		}
		public Identity ReadIdentity(TeamFoundationServer tfs, string identitySid)
		{
			var idService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
			return idService.ReadIdentity(SearchFactor.Sid, identitySid, QueryMembership.None);
		}
	}

	public class Build
	{
		/// <summary>
		/// Looks up definitions by team project name on the server's build service.
		/// </summary>
		public IBuildDefinition[] GetBuildDefinitions(string projectName, TeamFoundationServer tfs)
		{
			// Get the build server from the TFS
			IBuildServer buildServer = (IBuildServer)tfs.GetService(typeof(IBuildServer));

			// Get the build definition
			IBuildDefinition[] buildDefinitions = buildServer.QueryBuildDefinitions(projectName);

			return buildDefinitions;

		}

	}

	public class Users
	{
		public Users()
		{
		}
		/// <summary>
		/// Keys users by display name, so a user in several groups appears once, and of two users
		/// sharing a display name only the first one read is kept. Each member of each group costs
		/// one extra ReadIdentity call.
		/// </summary>
		public static Dictionary<string, Identity> GetUsersList(TeamFoundationServer tfs, VersionControlServer sourcecontrol, string teamProject)
		{
			var users = new Dictionary<string, Identity>();


			TeamProject source = sourcecontrol.GetTeamProject(teamProject);
			IGroupSecurityService groupSecurityService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
			Identity[] applicationGroups = groupSecurityService.ListApplicationGroups(source.ArtifactUri.AbsoluteUri);

			foreach (Identity group in applicationGroups)
			{

				Identity[] idMembers = groupSecurityService.ReadIdentities(SearchFactor.Sid, new[] { group.Sid }, QueryMembership.Expanded);

				foreach (Identity id in idMembers)
				{
					// A group with no members has a null Members array, so it is skipped.
					if (id.Members != null)
					{
						foreach (string member in id.Members)
						{
							Identity userInfo = groupSecurityService.ReadIdentity(SearchFactor.Sid, member, QueryMembership.None);
							if (!users.ContainsKey(userInfo.DisplayName))
							{
								users.Add(userInfo.DisplayName, userInfo);
							}

						}
					}

				}

			}

			return users;
		}


		/// <summary>
		/// An empty roles string keeps every group. Otherwise only groups whose display name equals
		/// roles exactly, with case counted, are read: roles "Contributors" collects members of
		/// that group alone. roles must not be null, since Equals is called on it.
		/// </summary>
		public static Dictionary<string, Identity> GetUsersInProjectRole(TeamFoundationServer tfs, VersionControlServer sourcecontrol, string teamProject, string roles)
		{
			var users = new Dictionary<string, Identity>();


			TeamProject source = sourcecontrol.GetTeamProject(teamProject);
			IGroupSecurityService groupSecurityService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
			Identity[] applicationGroups = groupSecurityService.ListApplicationGroups(source.ArtifactUri.AbsoluteUri);

			foreach (Identity group in applicationGroups)
			{

				Identity[] idMembers = groupSecurityService.ReadIdentities(SearchFactor.Sid, new[] { group.Sid }, QueryMembership.Expanded);

				foreach (Identity id in idMembers)
				{
					if (roles.Equals("") || roles.Equals(id.DisplayName))
					{
						if (id.Members != null)
						{
							foreach (string member in id.Members)
							{
								Identity userInfo = groupSecurityService.ReadIdentity(SearchFactor.Sid, member, QueryMembership.None);
								if (!users.ContainsKey(userInfo.DisplayName))
								{
									users.Add(userInfo.DisplayName, userInfo);
								}

							}
						}
					}

				}

			}

			return users;
		}

		/// <summary>
		/// Same walk as GetUsersInProjectRole, repeated for each team project without refreshing
		/// the list, with the same rule for roles.
		/// </summary>
		public static Dictionary<string, Identity> GetAllUsersInProjectRole(TeamFoundationServer tfs, VersionControlServer sourcecontrol, string roles)
		{
			var users = new Dictionary<string, Identity>();

			foreach (TeamProject teamProj in Classes.Projects.GetAllTeamProjects(sourcecontrol, false))
			{
				TeamProject source = sourcecontrol.GetTeamProject(teamProj.Name);
				IGroupSecurityService groupSecurityService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
				Identity[] applicationGroups = groupSecurityService.ListApplicationGroups(teamProj.ArtifactUri.AbsoluteUri);

				foreach (Identity group in applicationGroups)
				{

					Identity[] idMembers = groupSecurityService.ReadIdentities(SearchFactor.Sid, new[] { group.Sid }, QueryMembership.Expanded);

					foreach (Identity id in idMembers)
					{
						if (roles.Equals("") || roles.Equals(id.DisplayName))
						{
							if (id.Members != null)
							{
								foreach (string member in id.Members)
								{
									Identity userInfo = groupSecurityService.ReadIdentity(SearchFactor.Sid, member, QueryMembership.None);
									// Keyed by SID, unlike the per-project methods, so two users
									// with the same display name are both kept, while a user found
									// in several projects appears once.
									if (!users.ContainsKey(userInfo.Sid))
									{
										users.Add(userInfo.Sid, userInfo);
									}

								}
							}
						}

					}

				}
			}

			return users;
		}

		/// <summary>
		/// A null or empty project name returns null rather than an empty dictionary, so callers
		/// must check for null.
		/// </summary>
		public static Dictionary<string, Identity> GetGroupsInProject(TeamFoundationServer tfs, VersionControlServer sourcecontrol, string teamProject)
		{
			if (string.IsNullOrEmpty(teamProject))
			{
				return null;
			}

			var groups = new Dictionary<string, Identity>();


			TeamProject source = sourcecontrol.GetTeamProject(teamProject);
			IGroupSecurityService groupSecurityService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
			Identity[] applicationGroups = groupSecurityService.ListApplicationGroups(source.ArtifactUri.AbsoluteUri);

			foreach (Identity group in applicationGroups)
			{
				// The first group of a display name is kept.
				if (!groups.ContainsKey(group.DisplayName))
				{
					groups.Add(group.DisplayName, group);
				}
			}

			return groups;
		}

		/// <summary>
		/// Looks up a single identity by account name without membership; when no identity is found
		/// the method returns null.
		/// </summary>
		public static Identity GetUserInfo(TeamFoundationServer tfs, string accountname)
		{


			var idService = (IGroupSecurityService)tfs.GetService(typeof(IGroupSecurityService));
			Identity id = idService.ReadIdentity(SearchFactor.AccountName, accountname, QueryMembership.None);
			if (id != null)
			{
				return id;

			}
			return null;

		}
	}
}

// Stand-in for the Team Foundation Server client library and its server, neither of which can be
// had here: a plain in-memory server whose content the caller fills, with only the members that
// TFSMailer calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
	public class TeamFoundationServer : ICommonStructureService, IGroupSecurityService, IBuildServer
	{
		public List<ProjectInfo> Projects = new List<ProjectInfo>();
		public List<Identity> Identities = new List<Identity>();
		public List<Workspace> Workspaces = new List<Workspace>();
		public List<IBuildDefinition> BuildDefinitions = new List<IBuildDefinition>();
		public string AuthenticatedUser;

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(VersionControlServer))
			{
				return new VersionControlServer(this);
			}
			// Here the server object itself answers for every service interface it implements,
			// unlike the real client, where GetService hands back separate service objects.
			return serviceType.IsInstanceOfType(this) ? this : null;
		}

		public ProjectInfo[] ListAllProjects()
		{
			return Projects.ToArray();
		}

		// An application group's Domain is the URI of its team project.
		public Identity[] ListApplicationGroups(string projectUri)
		{
			return Identities.Where(i => i.Domain == projectUri).ToArray();
		}

		/// <summary>
		/// QueryMembership is ignored here and Members come back as stored, whereas the real
		/// service fills Members only when membership is asked for.
		/// </summary>
		public Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership)
		{
			return Identities.FirstOrDefault(i => (factor == SearchFactor.Sid ? i.Sid : i.AccountName) == factorValue);
		}

		public Identity[] ReadIdentities(SearchFactor factor, string[] factorValues, QueryMembership queryMembership)
		{
			return factorValues.Select(v => ReadIdentity(factor, v, queryMembership)).ToArray();
		}

		public IBuildDefinition[] QueryBuildDefinitions(string teamProject)
		{
			return BuildDefinitions.Where(d => d.TeamProject == teamProject).ToArray();
		}
	}
}

namespace Microsoft.TeamFoundation.Server
{
	public enum SearchFactor { Sid, AccountName }

	public enum QueryMembership { None, Expanded }

	public class ProjectInfo
	{
		public string Name { get; set; }
		public string Uri { get; set; }
	}

	public class Identity
	{
		public string Sid { get; set; }
		public string AccountName { get; set; }
		public string DisplayName { get; set; }
		public string Domain { get; set; }
		public string[] Members { get; set; }
	}

	public interface ICommonStructureService
	{
		ProjectInfo[] ListAllProjects();
	}

	public interface IGroupSecurityService
	{
		Identity[] ListApplicationGroups(string projectUri);
		Identity ReadIdentity(SearchFactor factor, string factorValue, QueryMembership queryMembership);
		Identity[] ReadIdentities(SearchFactor factor, string[] factorValues, QueryMembership queryMembership);
	}
}

namespace Microsoft.TeamFoundation.VersionControl.Client
{
	public class Workspace
	{
		public string Name { get; set; }
		public string OwnerName { get; set; }
		public string Computer { get; set; }
	}

	public class TeamProject
	{
		public string Name { get; set; }
		public Uri ArtifactUri { get; set; }
	}

	public class VersionControlServer
	{
		private readonly Microsoft.TeamFoundation.Client.TeamFoundationServer server;
		private TeamProject[] teamProjects;

		public VersionControlServer(Microsoft.TeamFoundation.Client.TeamFoundationServer server)
		{
			this.server = server;
		}

		public string AuthenticatedUser
		{
			get { return server.AuthenticatedUser; }
		}

		public Workspace[] QueryWorkspaces(string workspaceName, string workspaceOwner, string computer)
		{
			return server.Workspaces.Where(w => (workspaceName == null || w.Name == workspaceName)
				&& (workspaceOwner == null || w.OwnerName == workspaceOwner)
				&& (computer == null || string.Equals(w.Computer, computer, StringComparison.OrdinalIgnoreCase))).ToArray();
		}

		// The list read once is kept, and read again from the server only when refresh is true.
		public TeamProject[] GetAllTeamProjects(bool refresh)
		{
			if (refresh || teamProjects == null)
			{
				teamProjects = server.Projects.Select(ToTeamProject).ToArray();
			}
			return teamProjects;
		}

		public TeamProject GetTeamProject(string name)
		{
			return server.Projects.Where(p => p.Name == name).Select(ToTeamProject).FirstOrDefault();
		}

		private static TeamProject ToTeamProject(ProjectInfo info)
		{
			return new TeamProject { Name = info.Name, ArtifactUri = new Uri(info.Uri) };
		}
	}
}

namespace Microsoft.TeamFoundation.Build.Client
{
	public interface IBuildDefinition
	{
		string TeamProject { get; }
		string Name { get; }
	}

	public class BuildDefinition : IBuildDefinition
	{
		public string TeamProject { get; set; }
		public string Name { get; set; }
	}

	public interface IBuildServer
	{
		IBuildDefinition[] QueryBuildDefinitions(string teamProject);
	}
}

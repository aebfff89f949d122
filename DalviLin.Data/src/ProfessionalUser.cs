using System;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// The professional view of a user: the company that owns the account and the teams the user
	/// belongs to.
	/// </summary>
	public class ProfessionalUser : NotifyClass
	{
		protected User _user;
		internal ManagedCollection<Team> _teams;

		public ProfessionalUser(User professionalUser)
		{
			_user = professionalUser;
		}

		public Guid ID
		{
			get { return _user.ID; }
		}

		public User User
		{
			get { return _user; }
		}

		public Company Company
		{
			get { return Company.LoadById(_user.OwnerGuid); }
		}

		public bool IsCompanyAdmin
		{
			get { return Company != null && Company.IsCompanyAdmin(_user); }
		}

		public ManagedCollection<Team> Teams
		{
			get
			{
				lock (this)
				{
					if (_teams == null)
						_teams = new ManagedCollection<Team>(CommandType.GetTeamsForProfessional, ID.ToString(), delegate { return Team.LoadTeamsByMember(this); });
				}
				return _teams;
			}
		}

		public void InvalidateProperty(string property)
		{
			DoPropertyChanged(property);
		}

		/// <summary>
		/// Does nothing if Teams has never been read.
		/// </summary>
		public void InvalidateTeams()
		{
			if (_teams != null)
				_teams.Invalidate();
		}

		public static void ClearTeams(Guid memberGuid)
		{
			Team.ClearTeamsForMember(memberGuid);
		}

		public static void SaveTeamLink(ObjectSet set, Guid memberGuid, Guid teamGuid)
		{
			LocalDB.Current.ExecuteNonQuery("INSERT INTO teammember (userguid, teamguid) VALUES (?, ?)", memberGuid.ToString(), teamGuid.ToString());
		}
	}

	/// <summary>
	/// A professional user who manages teams.
	/// </summary>
	public class Manager : ProfessionalUser
	{
		internal ManagedCollection<Team> _managedTeams;

		public Manager(User manager) : base(manager)
		{
		}

		public ManagedCollection<Team> ManagedTeams
		{
			get
			{
				lock (this)
				{
					if (_managedTeams == null)
						_managedTeams = new ManagedCollection<Team>(CommandType.RequestTeamsForManager, ID.ToString(), delegate { return Team.LoadTeamsByManager(this); });
				}
				return _managedTeams;
			}
		}
	}
}

using System;
using System.IO;
using System.Reflection;
using System.Xml;
using DalviLin.Data;
using DalviLin.Runtime;
using GlobalCommon.Text;
using Xunit;

namespace DalviLin.Tests
{
	[Collection("LocalDB")]
	public class HomeLoginTests : DataTestBase
	{
		/// <summary>
		/// PerformLoginActivity cannot load under Mono (its parameter holds the WPF LoginCtrl), so its
		/// offline rule is checked on what the rule reads: the user saved at the last online login,
		/// found by login, with its password hash and the date of that login (at most 21 days ago).
		/// </summary>
		[Fact]
		public void OfflineLoginFindsTheSavedUserWithItsPasswordHashAndLastServerLogin()
		{
			User user = NewUser(UserType.Student, Guid.Empty);
			user.Login = "Offline" + user.ID;
			user.PasswordHash = StringUtils.GeneratePasswordHashString("secret");
			user.LastServerLogin = DateTime.Now.AddDays(-20);
			user.Save();

			User saved = Reload(user, () => User.LoadByLogin(user.Login.ToLower()));
			Assert.Equal(StringUtils.GeneratePasswordHashString("secret"), saved.PasswordHash);
			Assert.NotEqual(StringUtils.GeneratePasswordHashString("Secret"), saved.PasswordHash);
			Assert.InRange(DateTime.Now.Subtract(saved.LastServerLogin.Value).TotalDays, 20, 21);
		}

		[Fact]
		public void EveryMenuItemStartsAnActivityOfTheBuiltAssemblies()
		{
			var doc = new XmlDocument();
			string home = Path.Combine(Path.GetDirectoryName(typeof(HomeLoginTests).Assembly.Location), "ObviRix.Home.dll");
			using (Stream stream = Assembly.LoadFrom(home).GetManifestResourceStream("ObviRix.Home.menu.xml"))
				doc.Load(stream);

			XmlNodeList items = doc.SelectNodes("/menus/menu[@role]/section/menuItem[@activity]");
			Assert.NotEmpty(items);
			foreach (XmlElement item in items)
			{
				Type activity = Type.GetType(item.GetAttribute("activity"));
				Assert.True(activity != null && typeof(IActivity).IsAssignableFrom(activity), item.GetAttribute("activity"));
			}

			// The role is the user type's name (the one each value is declared under first).
			foreach (UserType type in Enum.GetValues(typeof(UserType)))
			{
				string role = type == UserType.ValroDexAdmin ? "Administrator" : User.NameOf(type);
				Assert.True(doc.SelectSingleNode("/menus/menu[@role='" + role + "']") != null, role);
			}
			Assert.Equal("Teacher", User.NameOf(UserType.Instructor));
		}
	}
}

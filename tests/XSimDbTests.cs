/*
 * Tests a SimDb store round trip: accounts linked by a reference and a reference collection are
 * saved, written to a memory stream, read into a new SimDb, then queried by type and by indexed
 * field. Other tests cover deletion before writing, clearing a reference, and merging a clone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XSimDb;
using Xunit;

namespace DalviLin.Tests
{
	public class XSimDbTests
	{
		public class Account : Persistent
		{
			[IndexedField]
			public string _name;
			public int _age;
			public Reference<Account> _friend = new Reference<Account>();
			public ReferenceCollection<Account> _children = new ReferenceCollection<Account>();
		}

		/// <summary>
		/// The assertions only see what survived serialization, because the returned SimDb is built
		/// from the stream rather than the one that saved objs.
		/// </summary>
		static SimDb SaveAndReload(bool newest, params Persistent[] objs)
		{
			SimDb db = new SimDb(false, newest);
			db.Save(objs);
			MemoryStream ms = new MemoryStream();
			db.SaveDb(ms);
			// Rewinding is required because writing leaves the position at the end, so reading
			// from there would find no data.
			ms.Position = 0;
			return new SimDb(ms, false);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void StoresReloadsAndFindsByIndexedField(bool newest)
		{
			Account ann = new Account { _name = "Ann", _age = 30 };
			Account bob = new Account { _name = "Bob", _age = 30 };
			Account kid = new Account { _name = "Kid", _age = 3 };
			ann._friend.Value = bob;
			ann._children.Add(kid);

			SimDb db = SaveAndReload(newest, ann, bob, kid);

			// This lookup works because _name is the field marked IndexedField.
			List<Persistent> found = db.LoadByIndexedField(typeof(Account), "_name", "Ann");
			Account loaded = (Account)Assert.Single(found);
			Assert.Equal(30, loaded._age);
			// Checking the friend's age as well as its name shows that the referenced object came
			// back with its fields.
			Assert.Equal("Bob", loaded._friend.Value._name);
			Assert.Equal(30, loaded._friend.Value._age);
			Assert.Equal("Kid", loaded._children.Single()._name);
			// The count is three, since Bob and Kid were saved alongside Ann.
			Assert.Equal(3, db.LoadByType(typeof(Account)).Count);
			Assert.Empty(db.LoadByIndexedField(typeof(Account), "_name", "Nobody"));
		}

		[Fact]
		public void DeletedObjectIsGoneAfterReload()
		{
			Account ann = new Account { _name = "Ann" };
			Account bob = new Account { _name = "Bob" };
			SimDb db = new SimDb();
			db.Save(ann, bob);
			db.Delete(bob);
			MemoryStream ms = new MemoryStream();
			db.SaveDb(ms);
			ms.Position = 0;

			Assert.Equal("Ann", ((Account)Assert.Single(new SimDb(ms, false).LoadByType(typeof(Account))))._name);
		}

		[Fact]
		public void ReferenceCanBeCleared()
		{
			Account ann = new Account { _name = "Ann" };
			ann._friend.Value = new Account { _name = "Bob" };
			ann._friend.Value = null;
			Assert.Null(ann._friend.Value);
		}

		[Fact]
		public void MergeTakesReferenceReassignedOnClone()
		{
			Account ann = new Account { _name = "Ann" };
			Account bob = new Account { _name = "Bob" };
			Account cid = new Account { _name = "Cid" };
			ann._friend.Value = bob;
			Account clone = (Account)ann.Clone();
			// The HashSet compares with Equals and GetHashCode, so the clone counts as equal to
			// ann even though it is a different instance.
			Assert.Contains(clone, new HashSet<Persistent> { ann });
			clone._friend.Value = cid;
			ann.Merge(clone);
			Assert.Same(cid, ann._friend.Value);
		}
	}
}

using System;
using System.Globalization;
using System.Reflection;

using GlobalCommon;

using DalviLin.WCF.PortalService;

namespace DalviLin.Data
{
	/// <summary>
	/// Turns the portal's objects into the local data objects and back. A portal property sets the
	/// local property or field of the same name; an object already kept here is updated rather than
	/// made anew. Dates travel as TimeStamp strings.
	/// </summary>
	public static class PortalObjectConverter
	{
		public static User ToUser(PortalObject po, ObjectSet set = null)
		{
			// A missing or malformed ID makes the Guid constructor throw, so a bad portal object
			// never reaches Fill.
			Guid id = new Guid(po.ID);
			// An object already kept locally is updated in place, so properties the portal did not
			// send keep their earlier values.
			return Fill(User.LoadById(id) ?? new User(id), po);
		}

		public static School ToSchool(PortalObject po, ObjectSet set = null)
		{
			Guid id = new Guid(po.ID);
			return Fill(School.LoadById(id) ?? new School(id), po);
		}

		public static Organization ToOrganization(PortalObject po, ObjectSet set = null)
		{
			Guid id = new Guid(po.ID);
			return Fill(Organization.LoadById(id) ?? new Organization(id), po);
		}

		public static Company ToCompany(PortalObject po, ObjectSet set = null)
		{
			Guid id = new Guid(po.ID);
			return Fill(Company.LoadById(id) ?? new Company(id), po);
		}

		public static Class ToClass(PortalObject po, ObjectSet set)
		{
			Guid id = new Guid(po.ID);
			return Fill(Class.LoadById(id) ?? new Class(id), po);
		}

		public static Team ToTeam(PortalObject po)
		{
			Guid id = new Guid(po.ID);
			return Fill(Team.LoadById(id) ?? new Team(id), po);
		}

		public static Product ToProduct(PortalObject po, ObjectSet set)
		{
			int id = Convert.ToInt32(po.ID);
			return Fill(Product.LoadById(id) ?? new Product(id), po);
		}

		public static ProductActivation ToProductActivation(PortalObject po, ObjectSet set)
		{
			return Fill((ProductActivation)PortalObjectCache.RetrieveObject(typeof(ProductActivation), po.ID) ?? new ProductActivation(po.ID), po);
		}

		public static License ToLicense(PortalObject po)
		{
			int id = Convert.ToInt32(po.ID);
			return Fill(License.LoadById(id) ?? new License(id), po);
		}

		public static SCORMLicense ToSCORMLicense(PortalObject po)
		{
			return Fill(new SCORMLicense { ID = po.ID }, po);
		}

		public static Resource ToResource(PortalObject po, ObjectSet set)
		{
			return Fill(new Resource(new Guid(po.ID)), po);
		}

		public static ResourceResult ToResourceResult(PortalObject po, ObjectSet set)
		{
			// A result has no ID of its own. It is keyed by user, resource and result time, read
			// from its properties. Fill then sets those properties again.
			return Fill(new ResourceResult(new Guid(po.GetProperty("UserId")), new Guid(po.GetProperty("ResourceId")), (DateTime)FromText(po.GetProperty("ResultDateTime"), typeof(DateTime))), po);
		}

		public static ResourceScoreSummary ToResourceScoreSummary(PortalObject po, ObjectSet set)
		{
			return Fill(new ResourceScoreSummary(), po);
		}

		public static Certification ToCertification(PortalObject po, ObjectSet set)
		{
			Guid id = new Guid(po.ID);
			return Fill(Certification.LoadById(id) ?? new Certification(id), po);
		}

		public static CertificationExam ToCertificationExam(PortalObject po, ObjectSet set)
		{
			Guid id = new Guid(po.ID);
			return Fill(CertificationExam.LoadById(id) ?? new CertificationExam(id), po);
		}

		public static ExamSession ToExamSession(PortalObject po, ObjectSet set)
		{
			return Fill((ExamSession)PortalObjectCache.RetrieveObject(typeof(ExamSession), po.ID) ?? new ExamSession(new Guid(po.ID)), po);
		}

		public static ExamForm ToExamForm(PortalObject po, ObjectSet set)
		{
			return Fill(new ExamForm { ID = new Guid(po.ID) }, po);
		}

		public static OutlineProgress ToOutlineProgress(PortalObject po, ObjectSet set)
		{
			return Fill(new OutlineProgress { OutlineGuid = new Guid(po.ID) }, po);
		}

		public static Message ToMessage(PortalObject po)
		{
			return Fill(new Message(new Guid(po.ID)), po);
		}

		public static Note ToNote(PortalObject po)
		{
			return Fill(new Note(), po);
		}

		public static Bookmark ToBookmark(PortalObject po)
		{
			return Fill(new Bookmark { ID = new Guid(po.ID) }, po);
		}

		public static ReportDefinition ToReportDefinition(PortalObject po)
		{
			return Fill(new ReportDefinition(new Guid(po.ID)), po);
		}

		public static CommunicationTrigger ToCommunicationTrigger(PortalObject po)
		{
			return Fill(new CommunicationTrigger(po.ID), po);
		}

		/// <summary>
		/// The local object for a user, school, company or organization; null for other types.
		/// </summary>
		public static object ToLocalObject(PortalObject po, ObjectSet set)
		{
			switch (po.ObjectType)
			{
				case PortalObjectType.User:
					return ToUser(po, set);
				case PortalObjectType.School:
					return ToSchool(po, set);
				case PortalObjectType.Company:
					return ToCompany(po, set);
				case PortalObjectType.Organization:
					return ToOrganization(po, set);
				default:
					return null;
			}
		}

		/// <summary>
		/// A portal object of the object's type with the named properties, or all plain ones when
		/// none are named; names the object does not have are left out.
		/// </summary>
		public static PortalObject ToPortalObject(object obj, params string[] propertyNames)
		{
			Type type = obj.GetType();
			PortalObject po = new PortalObject();
			// The local type's name must match a PortalObjectType member, ignoring case. Any other
			// type makes Enum.Parse throw.
			po.ObjectType = (PortalObjectType)Enum.Parse(typeof(PortalObjectType), type.Name, true);
			PropertyInfo idProperty = type.GetProperty("ID") ?? type.GetProperty("Key");
			// Without an ID or Key property, the object must implement ICacheID, otherwise the
			// cast throws.
			po.ID = idProperty != null ? ToText(idProperty.GetValue(obj, null)) : ((ICacheID)obj).CacheID;
			if (propertyNames == null || propertyNames.Length == 0)
				propertyNames = Array.ConvertAll(Array.FindAll(type.GetProperties(), p => IsPlain(p.PropertyType) && p.GetIndexParameters().Length == 0), p => p.Name);
			foreach (string name in propertyNames)
			{
				PropertyInfo property = type.GetProperty(name);
				// ID already travels in po.ID, so it is not repeated as a property.
				if (property != null && name != "ID")
					po.SetProperty(name, ToText(property.GetValue(obj, null)));
			}
			return po;
		}

		internal static T Fill<T>(T obj, PortalObject po)
		{
			foreach (NameValue nv in po.Properties ?? new NameValue[0])
			{
				// Members are looked up on T, the static type at the call, so members declared
				// only on a subclass are not set.
				PropertyInfo property = typeof(T).GetProperty(nv.Name);
				// Read-only properties, such as an ID backed by a readonly field, fall through to
				// a public field of the same case-sensitive name. Names matching neither are
				// ignored.
				if (property != null && property.GetSetMethod() != null)
					property.SetValue(obj, FromText(nv.Value, property.PropertyType), null);
				else
				{
					FieldInfo field = typeof(T).GetField(nv.Name);
					if (field != null)
						field.SetValue(obj, FromText(nv.Value, field.FieldType));
				}
			}
			return obj;
		}

		internal static bool IsPlain(Type type)
		{
			// Nullable types count by their underlying type, so int? is plain.
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime);
		}

		internal static object FromText(string text, Type type)
		{
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return string.IsNullOrEmpty(text) ? null : FromText(text, underlying);
			if (type == typeof(string))
				return text;
			if (type == typeof(Guid))
				return string.IsNullOrEmpty(text) ? Guid.Empty : new Guid(text);
			if (type == typeof(bool))
				return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
			if (type == typeof(DateTime))
				return text.Length == TimeStamp.MinStr.Length ? TimeStamp.Decode(text) : DateTime.Parse(text, CultureInfo.InvariantCulture);
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			// Empty text throws here.
			if (type == typeof(char))
				return text[0];
			// The invariant culture makes "1.5" read as 1.5 for a double on every machine.
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		internal static string ToText(object value)
		{
			// A DateTime? with a value boxes as a DateTime and takes this path. A null one gives
			// an empty string, which FromText turns back into null.
			if (value is DateTime)
				return TimeStamp.Encode((DateTime)value);
			IFormattable formattable = value as IFormattable;
			return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value != null ? value.ToString() : string.Empty;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DalviLin.Data;
using DalviLin.WCF.PortalService;
using Xunit;

namespace DalviLin.Tests
{
	[Collection("LocalDB")]
	public class MessagesReportsTests : DataTestBase
	{
		[Fact]
		public void TypicalExamReportAppliesClassProductDateRangeAndPointsFilters()
		{
			User teacher = NewUser(UserType.Teacher, Guid.Empty), student = NewUser(UserType.Student, Guid.Empty);
			// A random product ID keeps these rows apart from rows that other tests save in the
			// shared database.
			var product = new Product(new Random().Next(1000, 1000000)) { Title = "Course", OutlineGuid = Guid.NewGuid() };
			product.Save();
			new ProductActivation(Guid.NewGuid().ToString()) { UserGuid = teacher.ID, CDId = product.ID }.Save();
			var exam = new Resource(Guid.NewGuid()) { Name = "Typical Exam 1", ResourceType = 'E', PossPoints = 20 };
			exam.Save();
			exam.SaveOutlineLink(product.ID, exam.ID, Guid.NewGuid(), "", "");
			new ResourceResult(student.ID, exam.ID, DateTime.Now.AddHours(-1)) { Score = 0.5f }.Save();
			// The date range from yesterday to today keeps only the result from an hour ago: 0.5 ×
			// 20 points = 10. The 0.9 from ten days ago falls outside it.
			new ResourceResult(student.ID, exam.ID, DateTime.Now.AddDays(-10)) { Score = 0.9f }.Save();
			var created = new Class(Guid.NewGuid()) { TeacherGuid = teacher.ID, Name = "C" };
			created.Save();
			created.ApplyStudents(Answer(CommandStatus.Succeeded, student.ID), false);

			// The report and the filter values as the browser's group reports and filter lists give them.
			Report report = teacher.GetReports(ReportType.Private).Single(r => r.Title == "Typical Exam");
			Assert.Equal(new[] { "Class", "Product", "DateRange", "Bool:Show possible points" }, report.Filters);
			Class cls = teacher.AsTeacher.Classes.Single();
			ProductActivation activation = ((IEnumerable<ProductActivation>)cls.ReportProducts).Single();
			// The filter values are given in the order of report.Filters.
			report.Build(teacher, new FilterValues(new object[] { cls, activation, new DateRange(DateTime.Today.AddDays(-1), DateTime.Today), true }), null, new Font(FontFamily.GenericSansSerif, 9f));

			Assert.Equal(student, report.ReportData.Single()[0]);
			Assert.StartsWith("10 on ", report.Columns[1].DataToStringMethod(report.ReportData[0][1]));
		}

		[Fact]
		public void MessageComposedOfflineIsQueuedWithItsRecipients()
		{
			User student = NewUser(UserType.Student, Guid.Empty), teacher = NewUser(UserType.Teacher, Guid.Empty);

			Message.SendMessage("Subject", "Body", new[] { PortalObjectConverter.ToPortalObject(student, null), PortalObjectConverter.ToPortalObject(teacher, null) });

			bool more;
			Command sent = CommandPersistence.LoadCommands(100, new Dictionary<Guid, bool>(), out more).Last(c => c.CommandType == CommandType.SendMessage);
			// The queued command is deleted so it does not stay behind for other tests. The last
			// SendMessage is taken because others may already be queued.
			CommandPersistence.DeleteCommand(sent);
			Assert.Equal("Body", sent.GetParamByName("Text"));
			Assert.Equal(new[] { student.ID.ToString(), teacher.ID.ToString() }, sent.Objects.Select(o => o.ID));
			Assert.All(sent.Objects, o => Assert.Equal(PortalObjectType.User, o.ObjectType));
		}
	}
}

using System;
using DalviLin.Data;
using Xunit;

namespace DalviLin.Tests
{
	/// <summary>
	/// A student's class exam as the class page's exam panel reads it (ExamResults with the activation check).
	/// </summary>
	[Collection("LocalDB")]
	public class ExamResultsTests : DataTestBase
	{
		/// <summary>
		/// Builds a certification linked to a new product, a class exam on it and a one-hour
		/// session starting startMinutes from now. The product comes back so the test can add
		/// activations for it.
		/// </summary>
		static ExamSession ClassExamSession(User student, byte retakes, int startMinutes, out Product product)
		{
			var cert = new Certification(Guid.NewGuid());
			cert.Save();
			product = new Product(new Random().Next(1000, 1000000)) { Title = "Course" };
			product.Save();
			Certification.SaveProductLink(null, product.ID, cert.ID, 0);
			var exam = new CertificationExam(Guid.NewGuid()) { CertificationGuid = cert.ID, ClassGuid = Guid.NewGuid(), AllowedRetakes = retakes };
			exam.Save();
			var session = new ExamSession(Guid.NewGuid()) { StudentGuid = student.ID, CertificationExamGuid = exam.ID,
				ScheduledStartDateUtc = DateTime.UtcNow.AddMinutes(startMinutes), ScheduledEndDateUtc = DateTime.UtcNow.AddMinutes(startMinutes + 60) };
			session.Save();
			return session;
		}

		[Fact]
		public void ScheduledExamOpensInItsWindowOnlyWithACurrentActivation()
		{
			User student = NewUser(UserType.Student, Guid.Empty);
			Product product;
			ExamSession session = ClassExamSession(student, 0, 30, out product);
			// This activation expired yesterday, so HasRequiredActivation stays false even after
			// the window opens.
			new ProductActivation(Guid.NewGuid().ToString()) { UserGuid = student.ID, CDId = product.ID, ExpirationDate = DateTime.Now.Date.AddDays(-1) }.Save();

			var results = new ExamResults(session.CertificationExam, student.AsStudent, true);
			Assert.False(results.InScheduledTime);
			Assert.False(results.HasRequiredActivation);
			Assert.StartsWith("Scheduled", results.Status);

			// A start five minutes ago puts now inside the window, but the expired activation
			// alone still keeps the exam closed.
			session.ScheduledStartDateUtc = DateTime.UtcNow.AddMinutes(-5);
			session.Save();
			Assert.False(new ExamResults(session.CertificationExam, student.AsStudent, true).IsAvailable);
			// An activation with no ExpirationDate set counts as current, so the same session now
			// opens.
			new ProductActivation(Guid.NewGuid().ToString()) { UserGuid = student.ID, CDId = product.ID }.Save();
			results = new ExamResults(session.CertificationExam, student.AsStudent, true);
			Assert.True(results.IsAvailable && results.IsNew);
			Assert.Equal("Available", results.Status);
			Assert.Equal("Take Exam", results.LaunchText);
		}

		[Fact]
		public void AttemptCompletesTheExamOncePassedOrWithNoRetakeLeft()
		{
			User student = NewUser(UserType.Student, Guid.Empty);
			Product product;
			ExamSession session = ClassExamSession(student, 1, -5, out product);
			session.DateCompletedUtc = DateTime.UtcNow;
			session.FinalScore = 0.5f;
			session.PassingScore = 0.7f;
			session.Save();
			// Each call builds fresh results, so every assert sees the exam's current
			// AllowedRetakes and the session's current scores.
			Func<ExamResults> results = () => new ExamResults(session.CertificationExam, student.AsStudent, false);

			Assert.True(results().IsAvailable);
			Assert.False(results().IsNew);
			Assert.Equal("Retake Exam", results().LaunchText);
			// With no retake left, 50% against a 70% pass mark ends the exam as failed.
			session.CertificationExam.AllowedRetakes = 0;
			Assert.False(results().IsAvailable);
			Assert.Equal("Failed, score 50%", results().Status);
			session.CertificationExam.AllowedRetakes = 1;
			// 0.8 clears the 0.7 mark, so the exam is completed even though a retake is still
			// allowed.
			session.FinalScore = 0.8f;
			Assert.True(results().IsCompleted);
			Assert.Equal("Passed, score 80%", results().Status);
		}
	}
}

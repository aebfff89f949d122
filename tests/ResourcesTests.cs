using System;
using System.Xml;
using ValroDex.Resources;
using Xunit;

namespace DalviLin.Tests
{
	public class ResourcesTests
	{
		[Fact]
		public void SimulationResourceIsReadFromItsDescription()
		{
			Guid id = Guid.NewGuid();
			// namespaces='a;b' is split on the semicolon into two entries. The quoted "two words"
			// in params must stay one parameter.
			string xml = "<resource guid='" + id + "' type='simulation' subtype='ObjectDBSim' namespaces='a;b'>" +
				"<linkedFiles><LinkedFile sourcefile='sims\\net.sdf' targetfile='net.sdf'/></linkedFiles>" +
				"<simulation><autorun><simulator name='router' params='-x \"two words\"'/></autorun><hosting src='scenario.htm'/></simulation></resource>";
			Assert.Equal("ObjectDBSim", Resource.ExtractResourceSubType(xml));
			SimulationResource sim = new SimulationResource(xml);
			Assert.Equal(id, sim.ResourceId);
			Assert.Equal(2, sim.Namespaces.Count);
			Assert.Equal(1, sim.LinkedFiles.Count);
			Assert.Equal("scenario.htm", sim.ScenarioUrl);
			// The quotes are removed and the words inside them stay together, so `-x "two words"`
			// gives two entries, not three.
			Assert.Equal(new[] { "-x", "two words" }, sim.AutoRun[0].ParametersAsArray);
		}

		[Fact]
		public void MalformedDescriptionsAreRejected()
		{
			// An unclosed tag fails as XML. A well-formed tag with a guid attribute that is not a
			// Guid fails as a format error.
			Assert.Throws<XmlException>(() => new Resource("<resource guid='x'"));
			Assert.Throws<FormatException>(() => new Resource("<resource guid='not-a-guid'/>"));
		}

		[Fact]
		public void ViewerResponseIsReadFromItsOwnXml()
		{
			ViewerResponse response = new ViewerResponse(new Resource(), new Context(Guid.NewGuid()));
			response.Results.ActualScore = 2;
			// The copy is built only from the first response's XML, so the score and context id
			// must survive that text.
			ViewerResponse read = new ViewerResponse(response.ToString());
			Assert.Equal(2f, read.Results.ActualScore);
			Assert.Equal(response.Context.Id, read.Context.Id);
		}
	}
}

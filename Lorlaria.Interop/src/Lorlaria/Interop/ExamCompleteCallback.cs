/*
 * Declares the callback type that receives one exam score, or null.
 */
using Lorlaria.Data;

namespace Lorlaria.Interop
{
	public delegate void ExamCompleteCallback(ExamScore examScore);
}

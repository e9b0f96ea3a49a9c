/*
 * Declares an empty Processor class with no state or behavior.
 */
using System.Web;

namespace Fenrotor.Fulfillment
{
	public class Processor
	{
	}
}

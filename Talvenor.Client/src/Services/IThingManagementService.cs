using System.Collections.Generic;
using System.Threading.Tasks;
using Talvenor.Api;

namespace Talvenor.Client.Services
{
	/// <summary>
	/// GetThings and AddThing query the server, while Things returns the automatically synchronized
	/// snapshot, so the two can differ.
	/// </summary>
	public interface IThingManagementService
	{
		/// <summary>
		/// Get user things
		/// </summary>
		/// <param name="tag">If set only things with coresponding tag are selected</param>
		Task<IReadOnlyList<TalvenorThing>> GetThings(string tag = null);

		/// <summary>
		/// Add thing
		/// </summary>
		/// <param name="tag">Tag of the new thing</param>
		Task<TalvenorThing> AddThing(string tag = "");

		/// <summary>
		/// Delete thing
		/// </summary>
		/// <param name="thing">Thing to delete</param>
		Task RemoveThing(TalvenorThing thing);
		
		/// <summary>
		/// User things provided by automatic synchronization
		/// </summary>
		IEnumerable<TalvenorThing> Things { get; }
	}
}

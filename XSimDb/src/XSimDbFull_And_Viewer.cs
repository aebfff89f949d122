using System.Collections;
using System.Collections.Generic;

namespace XSimDb
{
	interface ICloneReference
	{
		/// <summary>
		/// The clonePool collects the persistent objects taking part in one clone operation.
		/// </summary>
		object MakeClonableInstance( List<Persistent> clonePool );
		bool IsClonedReferenceOf( Persistent p );
		bool IsClonedReference();
		object WrapPersistent( Persistent p );
		bool EquivalentReference( Persistent p );
	}

	// Used during cloning...
	interface ICloneReferenceCollection
	{
		object MakeClonableInstance( List<Persistent> clonePool );
	}

	// Handles both events and connections in persistent data...
	// This is NOT a part of the IEvalData interface since there may be times when you
	// want to add more events to a frozen editable data set. (Since things like eval names
	// can change on Compile() you may find yourself adding more links to the picture
	// for things like "user events".)
	public interface IEvalManager
	{
		void AddEventEntry( int objectId, string eventName, string eventValue );
		void RemoveEventEntry( int objectId, string eventName );
		bool ContainsEventEntry( int objectId, string eventName );
		void ClearEvents();

		int[] GetUserEventIds();
		Dictionary<string, string> GetUserEventsForObject( Persistent p );
	}

	public interface IID
	{
		int? PersistentId { get; }
	}

	public interface IPersistent : IID
	{
		Persistent PersistentValue { get; }
		bool IsDeleted { get; }
	}

	/// <summary>
	/// FindObject walks collections only through Count, GetItem and enumeration.
	/// </summary>
	public interface IPersistentEnumerator
	{
		int Count { get; }
		IEnumerator<Persistent> GetEnumerator();
		/// <summary>
		/// Index 0 is the first item, as FindObject checks idx against Count before calling.
		/// </summary>
		Persistent GetItem( int idx );
	}

	interface IReference
	{
		Persistent PersistentValue { get; }
		/// <summary>
		/// The manager is passed as object, so implementers cast it themselves.
		/// </summary>
		void SetIdAndManager( int id, object manager );
	}

	public interface IReferenceCollection : IEnumerable
	{
		int Count { get; }
		/// <summary>
		/// Ids are given as a batch and replace the stored ones together with the manager.
		/// </summary>
		void SetIdsAndManager( int[] ids, object manager );
		void Remove( Persistent persistent );
		void MoveItemToIndex( int index, Persistent persistent );
		Persistent GetItem( int index );
		void Clear();
		void SafeAdd( Persistent p );
	}

	public delegate void PersistentEventHandler( object sender, PersistentEventArgs args );
	public delegate void PersistentSavedHandler( SimDb database, Persistent p );

	public enum RecurseStyle
	{
		/// <summary>
		/// The numeric values may be stored or compared, so do not renumber them.
		/// </summary>
		None = 0,
		OwnedObjects = 1
	}
}

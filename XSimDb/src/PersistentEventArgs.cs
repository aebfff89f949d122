/*
 * Carries the Persistent object an event concerns; the object is fixed at construction.
 */
namespace XSimDb {
  public class PersistentEventArgs {
    readonly public Persistent PersistentObject;
    public PersistentEventArgs(Persistent obj) {
      this.PersistentObject = obj;
    }
  }
}

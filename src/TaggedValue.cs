/*
 * Pairs an arbitrary object with an integer tag as a value type whose equality and hash use both
 * parts.
 */
using Sys = global::System;

internal readonly struct TaggedValue: Sys.IEquatable<TaggedValue> {
   private readonly object value;
   private readonly int tag;

   public TaggedValue(object value, int tag) {
      this.value = value;
      this.tag = tag;
   }

   [Sys.ComponentModel.EditorBrowsable(Sys.ComponentModel.EditorBrowsableState.Never)]
   public object GetValue() {
      return value;
   }

   [Sys.ComponentModel.EditorBrowsable(Sys.ComponentModel.EditorBrowsableState.Never)]
   public int GetTag() {
      return tag;
   }

   public bool Equals(TaggedValue other) {
      if (tag != other.tag) {
         return false;
      }
      // Tags are compared first; object.Equals then treats two null values as equal and otherwise
      // calls the value's own Equals.
      return object.Equals(value, other.value);
   }

   [Sys.ComponentModel.EditorBrowsable(Sys.ComponentModel.EditorBrowsableState.Never)]
   public override bool Equals(object obj) {
      if (!(obj is TaggedValue)) {
         return false;
      }
      return Equals((TaggedValue)obj);
   }

   [Sys.ComponentModel.EditorBrowsable(Sys.ComponentModel.EditorBrowsableState.Never)]
   public override int GetHashCode() {
      // A null value hashes as 0 before the tag is mixed in, so two equal null-valued pairs hash
      // alike.
      int hash = value != null ? value.GetHashCode() : 0;
      return HashMixer.MixHash(hash, tag);
   }
}

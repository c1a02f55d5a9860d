/*
 * Three modes, with Clone as the default value zero.
 */
namespace SourceTree.ViewModel
{
   public enum CloneNewAddMode
   {
      Clone,
      AddWorkingCopy,
      CreateNew,
   }
}

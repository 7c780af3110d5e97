using lanbenia.pnds.service.tree;
using lanbenia.pnds.viewmodel.application.areas.navigation;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    /// <summary>
    /// ViewModel class for dummy controls with no "possibility"
    /// to assign any kind of interaction. Some <see cref="PnDTreeViewItem"/>
    /// for example does not have any kind of editable interaction.
    /// They only used to build a nice tree structure.
    /// </summary>
    public class UCEmpty : UCBaseViewModel
    {
        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="UCEmpty"/> class.
        /// </summary>
        /// <param name="moduleEntry">The module entry.</param>
        /// <param name="parentViewModel">The parent view model.</param>
        public UCEmpty(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel)
            : base(moduleEntry, parentViewModel)
        {
            
        }

        #endregion

        /// <summary>
        /// Overrides ToString.
        /// </summary>
        /// <returns>An empty <see cref="string"/>.</returns>
        public override string ToString()
        {
            // An empty text keeps this placeholder node from showing a type name where its text is
            // displayed, since it has no editable value.
            return string.Empty;
        }
    }
}

/*
 * Builds the gem extraction popup from the gem in the state. Inside one user read context,
 * ExtractGemHelper decides the popup type and builds the extractor list. Each list item reports
 * back through Click with an action and an optional item id. Click maps these actions to commands:
 * RemoveGemCmd with an owned item, opening the black market at its gem removals category, or
 * BreakGemCmd. The commands close the popup only when IfOk reports success.
 */
namespace Assets.ViewModel.Base.Popups
{
  using Assets.Model.Base;
  using Assets.Model.Base.Gameplay.Common.SceneObjects;
  using Assets.Model.Base.Gameplay.Shop.BlackMarket.Data;
  using Assets.Model.Base.Gameplay;
  using Assets.ViewModel.Base.Common.Contextes;
  using Assets.ViewModel.Base.Common.Contextes.Core;
  using Assets.ViewModel.Base.Common.Misc;
  using Assets.ViewModel.Base.Popups.RemoveGemsPopup;
  using System;

  public partial class ExtractGemPopupContext : PopupContext<ExtractGemPopupContext.State>
  {
    public readonly StringProperty DescriptionText = new StringProperty();

    public readonly StringProperty ExtractorExistanceInfo = new StringProperty();

    public readonly IntProperty ContentTypeId = new IntProperty();

    public readonly Collection<ExtractGemListItemContext> ExtractorsList = new Collection<ExtractGemListItemContext>();

    public ExtractGemPopupContext()
    {
    }

    protected override void Set()
    {
      // A missing gem or gem info returns before anything is set, so every bound property keeps
      // its earlier value.
      if ((this.CurrentState.Gem == null) || (this.CurrentState.Gem.GemInfo == null))
      {
        return;
      }
      ExtractGemPopupType extractGemPopupType;
      // Both helper calls share this read context, and it is disposed before the text properties
      // are set.
      using (UserReadContext context = AppModel.ReadUserOrUseCurrent())
      {
        extractGemPopupType = ExtractGemHelper.GetExtractGemPopupType(context, this.CurrentState.Gem);
        this.ExtractorsList.Set(ExtractGemHelper.GetExtractorsList(context, this.CurrentState.Gem, extractGemPopupType, new Action<ExtractorActionType, int?>(this.Click)));
      }
      // The popup type found inside the read context is exposed as an int, so the view can choose
      // its layout.
      this.ContentTypeId.Set((int)extractGemPopupType);
      this.ExtractorExistanceInfo.Set(ExtractGemHelper.GetExtractGemItemsExistanceInfoText(extractGemPopupType));
      this.DescriptionText.Set(ExtractGemHelper.GetExtractGemPopupDesctiption(this.CurrentState.Gem));
    }

    /// <summary>
    /// Runs the action a list item reports: extract with the owned item, go to the gem removal
    /// offers, or break the gem (which extracts a low-level gem for free).
    /// </summary>
    private void Click(ExtractorActionType actionType, int? itemId)
    {
      var gem = this.CurrentState.Gem;
      switch (actionType)
      {
        case ExtractorActionType.Extract:
          // An Extract action with no item id does nothing, and the popup stays open.
          if (itemId.HasValue)
            new Assets.Model.Base.Gameplay.Gems.Commands.RemoveGemCmd(gem.Id, itemId.Value).IfOk(cmd => ClosePopup()).Execute();
          break;
        case ExtractorActionType.GoToMarket:
          // The popup closes before the black market form opens, whatever the form does.
          ClosePopup();
          AppViewModel.Forms.Open(FormType.BlackMarketForm, new Forms.BlackMarket.BlackMarketBaseContext.State(Forms.BlackMarket.Categories.GemRemovals));
          break;
        case ExtractorActionType.Destroy:
        // Destroy and FreeExtract both run BreakGemCmd on the gem.
        case ExtractorActionType.FreeExtract:
          new Assets.Model.Base.Gameplay.Gems.Commands.BreakGemCmd(gem.Id).IfOk(cmd => ClosePopup()).Execute();
          break;
      }
    }

    public override void ClosePopup()
    {
      Close(true);
    }

    public class State
    {
      public SceneObject Gem;
    }
  }
}

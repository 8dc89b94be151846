/*
 * Drives the game's full-screen cutscenes (hero intro, village with NPC shops and a tutorial
 * arrow, the game-completed credits scroll and the free-version end screen), choosing which to
 * show each frame from AppData.Cutscene. UpdateVisuals is the per-frame entry: it calls
 * UpdateCutscene, which collapses every screen, re-shows and animates the active one and, in the
 * village, rebuilds the shop rows through UpdateShopItemsForHero. Every button and shop row click
 * is routed into OnTextButtonClick, which branches on the sender's identity. The handlers and the
 * frame update share state through ConversationId, IsSellingGoods, HeroIndexShoping and the
 * visibility of ShopCanvas, ShopPanelList and ConfirmPurchaseCanvas, which together act as the
 * shop's state machine. The constructor must finish loading the three shop lists before the first
 * village frame reads them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DarkQuestSilverlight.Controls {
	public partial class CutsceneControl : UserControl, IUpdateVisuals {
		/// <summary>
		/// The three text pieces are joined in order by the TextTyped property below.
		/// </summary>
		string TextTypedSoFar;
		string CurrentLine;
		string CurrentWord;
		public float LastTimeTyped;
		public int CharacterIndex;
		public bool IsCompleted;
		public int Speed;
		public float Scale;
		public float TimeFinished;
		public CutscenePhaseId Phase;
		public CutsceneCompletedNextStepId CutsceneCompletedNextStep;
		public string HeroChosenId;
		public VillageNpcConversationId ConversationId;
		/// <summary>
		/// Indexes AppData.Session.HeroRefs directly as the hero the shop buys for or sells from;
		/// portrait clicks set it to 0, 1 or 2, so it must stay below the party size.
		/// </summary>
		public int HeroIndexShoping;
		/// <summary>
		/// Set by the tavern rest; UpdateCutscene clears it once the black screen is fully opaque,
		/// then shows the tavern's farewell line and fades back to white.
		/// </summary>
		public bool IsPlayingNightDayEffect;
		/// <summary>
		/// Recomputed from scratch on every village frame, starting from None.
		/// </summary>
		VillageTutorialPointer TutorialPointer;
		/// <summary>
		/// Scroll speed multiplier for the game-completed credits; it grows by 0.1 per second and
		/// is capped at 1, so the scroll reaches full speed after 10 seconds.
		/// </summary>
		public float GameComplatedAcceleration;
		public bool IsSellingGoods;
		/// <summary>
		/// Pulses between 0 and 0.8. The speed starts at 0, so the first frame lands in the "&lt;=
		/// 0" branch and sets it to 1; after that the value rises by 1.25 per second and reaches
		/// 0.8 in 0.64 s.
		/// </summary>
		float OultineAlphaAnimation;
		float OutlineAlphaAnimationSpeed;
		/// <summary>
		/// Pulses between 0 and 0.5 at 2 per second (0.25 s per sweep); like the outline pulse, it
		/// starts moving on the second frame because the speed begins at 0.
		/// </summary>
		float ButtonScaleAnimationValue;
		float ButtonScaleAnimationSpeed;

		/// <summary>
		/// Joins the pieces with no separator, e.g. "Hello " + "brave " + "hero" gives "Hello brave
		/// hero".
		/// </summary>
		public string TextTyped {
			get {
				return TextTypedSoFar + CurrentLine + CurrentWord;
			}
		}

		/// <summary>
		/// Typewriter shared by every dialogue line; VillageTalkText and buyFullGameAnimationText
		/// copy its TextTyped each frame, so starting a new line replaces whatever was being typed.
		/// </summary>
		public TextTyper TextTyper = new TextTyper();
		/// <summary>
		/// Filled once in the constructor from templates; UpdateShopItemsForHero later reorders
		/// these lists in place.
		/// </summary>
		List<GameObject> BlacksmithShopList= new List<GameObject>();
		List<GameObject> MagicianShopList= new List<GameObject>();
		List<GameObject> AlchemistShopList= new List<GameObject>();
		/// <summary>
		/// -1 means idle. A positive value counts down each frame and pins every shop row to 0.5
		/// opacity while it runs; when it reaches 0 it is set back to -1 on the following frame.
		/// </summary>
		float ShopCooldown = -1.0f;
		/// <summary>
		/// Normal and hover colours passed to the button text colour checks in the village frame.
		/// </summary>
		public static SolidColorBrush WhiteText = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
		public static SolidColorBrush HighlightText = new SolidColorBrush(Color.FromArgb(255, 255, 200, 000));
		/// <summary>
		/// Vertical bob of the tutorial arrow between -5 and 5 at 40 units per second, so one sweep
		/// takes 0.25 s.
		/// </summary>
		float AnimationArrowY = -5;
		float AnimationArrowSpeed = 40;

		/// <summary>
		/// InitializeComponent must come first so the named elements exist before handlers are
		/// attached and LoadSettings resizes them.
		/// </summary>
		public CutsceneControl() {
			InitializeComponent();
			// Starts the animator already at its maximum end with LerpValue 1.
			Animator.PlayToMax();
			Animator.LerpValue = 1.0f;
			// Every element is wired to OnTextButtonClick, which tells them apart by reference, so
			// the object compared there must be the exact one registered here (often Children[0]
			// of a button grid, not the grid itself).
			buySellItemButton.Children[0].MouseLeftButtonUp += OnTextButtonClick;
			canceBuySellButton.Children[0].MouseLeftButtonUp += OnTextButtonClick;
			HeroIntroAccepText.MouseLeftButtonUp += OnTextButtonClick;
			VillageShopInterfaceCloseButton.MouseLeftButtonUp += OnTextButtonClick;

			PresentatorFunctions.RegisterForMouseClick(ExitWindowsDemo, OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(acceptMissionButton.Children [0], OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(cancelMissionButton.Children [0], OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(adviceButton.Children[0], OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(closeShopTextButton, OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(shopHero0, OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(shopHero1, OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(shopHero2, OnTextButtonClick);
			PresentatorFunctions.RegisterForMouseClick(buyFullVersionButton, OnTextButtonClick);

			// Each child of ShopPanelList is expected to be a Grid; the click handler's fallback
			// branch matches the sender against these grids to find the chosen row.
			for (int i = 0; i < ShopPanelList.Children.Count; i++) {
				Grid g = ShopPanelList.Children [i] as Grid;
				g.MouseLeftButtonUp += OnTextButtonClick;
			}
			// The first Border inside each hero item grid receives the click rather than the grid.
			for (int i = 0; i < HeroItemsStackPanel.Children.Count; i++) {
				Grid g = HeroItemsStackPanel.Children [i] as Grid;
				Border b = g.Children [0] as Border;
				b.MouseLeftButtonUp += OnTextButtonClick;
			}
			// Hidden by default; LoadSettings shows it again for HardwareSettings.Xbox.
			this.XboxAStart.Visibility = Visibility.Collapsed;
			// Each call resolves a template group name into a list of created game objects for one
			// merchant.
			LoadShopList("BlacksmithEquipmentList",BlacksmithShopList);
			LoadShopList("AlchemistShopList",AlchemistShopList);
			LoadShopList("MagicianPowersList",MagicianShopList);
			// Must run once: every resize in LoadSettings multiplies the current value, so a
			// second call would scale twice.
			LoadSettings (AppData.SettingsId);
		}

		/// <summary>
		/// Opens the sell confirmation for the ItemHolder stored in the clicked Border's Tag.
		/// </summary>
		private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			PrepareToSellSelectedShopItem((sender as Border).Tag as ItemHolder);
		}

		public string TextToType;

		/// <summary>
		/// Resizes the layout in place for the current hardware setting. HardwareSettings.IPhone
		/// scales sizes and margins by AppConstants.InterfaceScaleFactor and fonts by 1.3 (a
		/// 20-point font becomes 26); HardwareSettings.Xbox uses fixed factors and absolute
		/// margins. Any other setting leaves the layout untouched.
		/// </summary>
		private void LoadSettings(HardwareSettings id){
			switch (id) {
			case HardwareSettings.IPhone:
				float scale=AppConstants.InterfaceScaleFactor;
				
				//changing ui text size	
				float fontScaleFactor = 1.3f;
				VillageTalkText.FontSize *= fontScaleFactor;
				VillageTalkText.Margin *=scale;
				
				// The gold readout grows by 1.3 × 0.9 = 1.17, slightly less than other text.
				gameGoldText.FontSize *= fontScaleFactor*0.9f;
				gameGoldText.Margin *= scale*0.9f;
					
				((TextBlock)acceptMissionButton.Children [1]).FontSize *= fontScaleFactor;
				((TextBlock)acceptMissionButton.Children [1]).Margin *= scale;
				((TextBlock)adviceButton.Children [1]).FontSize *= fontScaleFactor;
				((TextBlock)adviceButton.Children [1]).Margin *= scale;
				((TextBlock)cancelMissionButton.Children [1]).FontSize *= fontScaleFactor;
				((TextBlock)cancelMissionButton.Children [1]).Margin *= scale;
				
				acceptMissionButton.Margin *= scale;
				adviceButton.Margin *= scale;
				cancelMissionButton.Margin *= scale;
				
				acceptMissionButton.Height *=scale;
				adviceButton.Height *=scale;
				cancelMissionButton.Height *=scale;
				
				acceptMissionButton.Width *=scale;
				adviceButton.Width *=scale;
				cancelMissionButton.Width *=scale;
				
				ClassPowersText.FontSize*=scale;
				
				ArrowHelper.Width*=scale;
				ArrowHelper.Height*=scale;
				
				ShopCanvas.Margin*=scale;
				ShopCanvas.Width*=scale;
				ShopCanvas.Height*=scale;
				
				// The confirmation panel's inner Grid has four children in a fixed order (image
				// Border, name text, price text, second Border); PrepareToSellSelectedShopItem and
				// PrepareToBuySelectedShopItem rely on the same order.
				Grid purchaseCanvas=ConfirmPurchaseCanvas.Children[0] as Grid;
				purchaseCanvas.Width*=scale;
				purchaseCanvas.Height*=scale;
				Border purchaseCanvasBorder = (purchaseCanvas.Children[0] as Border);
				TextBlock purchaseCanvasTextBlock1 = (purchaseCanvas.Children[1] as TextBlock);
				TextBlock purchaseCanvasTextBlock2 = (purchaseCanvas.Children[2] as TextBlock);
				Border purchaseCanvasBorder2 = (purchaseCanvas.Children[3] as Border);
				purchaseCanvasTextBlock1.FontSize*=scale;
				purchaseCanvasTextBlock2.FontSize*=scale;
				
				purchaseCanvasBorder.Width*=scale;
				purchaseCanvasBorder.Height*=scale;
				purchaseCanvasBorder2.Width*=scale;
				purchaseCanvasBorder2.Height*=scale;
				
				purchaseCanvasBorder.Margin*=scale;
				purchaseCanvasTextBlock1.Margin*=scale;
				purchaseCanvasTextBlock2.Margin*=scale;
				purchaseCanvasBorder2.Margin*=scale;
				
				ConfirmPurchaseCanvas.Margin*=scale;
				ConfirmPurchaseCanvas.Width*=scale;
				ConfirmPurchaseCanvas.Height*=scale;
								
				ShopBackgroundCanvas.Width *=scale;
				ShopBackgroundCanvas.Height*=scale;
				ShopBackgroundCanvas.Top*=scale;
				
				buySellItemButton.Margin *=scale;
				buySellItemButton.Width *=scale;
				buySellItemButton.Height *=scale;
								
				canceBuySellButton.Margin *=scale;
				canceBuySellButton.Width *=scale;
				canceBuySellButton.Height *=scale;		
				
				(buySellItemButton.Children[1] as TextBlock).FontSize*=scale;
				(canceBuySellButton.Children[1] as TextBlock).FontSize*=scale;

				// Each shop row shares the confirmation panel's four-child layout. The name text
				// grows by scale while the price text grows by fontScaleFactor (1.3).
				for (int i = 0; i < ShopPanelList.Children.Count; i++) {
					purchaseCanvas=ShopPanelList.Children[i] as Grid;
					
					purchaseCanvas.Width*=scale;
					purchaseCanvas.Height*=scale;
					
					purchaseCanvasBorder = (purchaseCanvas.Children[0] as Border);
					purchaseCanvasTextBlock1 = (purchaseCanvas.Children[1] as TextBlock);
					purchaseCanvasTextBlock2 = (purchaseCanvas.Children[2] as TextBlock);
					purchaseCanvasBorder2 = (purchaseCanvas.Children[3] as Border);
					purchaseCanvasTextBlock1.FontSize*=scale;
					purchaseCanvasTextBlock2.FontSize*=fontScaleFactor;
					
					purchaseCanvasBorder.Width*=scale;
					purchaseCanvasBorder.Height*=scale;
					purchaseCanvasBorder2.Width*=scale;
					purchaseCanvasBorder2.Height*=scale;
					
					purchaseCanvasBorder.Margin*=scale;
					purchaseCanvasTextBlock1.Margin*=scale;
					purchaseCanvasTextBlock2.Margin*=scale;
					purchaseCanvasBorder2.Margin*=scale;
				}
				
				// Borders in ShopCanvas get margin and size scaled, StackPanels get the margin
				// only, and any other child type is left as is.
				for (int i = 0; i < ShopCanvas.Children.Count; i++) {
					Border b=ShopCanvas.Children[i] as Border;
					if(b!=null){
						b.Margin*=scale;
						b.Width *=scale;
						b.Height*=scale;
					}
					
					StackPanel sp=ShopCanvas.Children[i] as StackPanel;
					if(sp!=null){
						sp.Margin*=scale;
					}
				}
				break;
			// Text grows by 1.2 and buttons by 1.05, while the bottom buttons and gold readout get
			// fixed margins.
			case HardwareSettings.Xbox:
				VillageTalkText.FontSize *=1.2f;
				VillageTalkText.Margin *=1.2f;
				
				BottomButtonsPanel.Margin = new Thickness (0, 0, 0, 35);
				
				goldContainer.Margin=new Thickness (0, 30, 40, 0);
				
				acceptMissionButton.Width*=1.05f;
				adviceButton.Width*=1.05f;
				cancelMissionButton.Width*=1.05f;
				buySellItemButton.Width *=1.05f;
				canceBuySellButton.Width *=1.05f;
				
				((TextBlock)acceptMissionButton.Children [1]).FontSize *= 1.05f;
				((TextBlock)acceptMissionButton.Children [1]).Margin *= 1.05f;
				((TextBlock)adviceButton.Children [1]).FontSize *= 1.05f;
				((TextBlock)adviceButton.Children [1]).Margin *= 1.05f;
				((TextBlock)cancelMissionButton.Children [1]).FontSize *= 1.05f;
				((TextBlock)cancelMissionButton.Children [1]).Margin *= 1.05f;
				
				(buySellItemButton.Children[1] as TextBlock).FontSize *= 1.05f;
				(canceBuySellButton.Children[1] as TextBlock).FontSize *= 1.05f;
				
				// Pushes the score text 10 units down and sets its right and bottom margins to 0.
				ExitWindowsDemo_Copy2.Margin = new Thickness(ExitWindowsDemo_Copy2.Margin.Left, ExitWindowsDemo_Copy2.Margin.Top + 10, 0, 0);
				
				// Hides the exit button and shows the start prompt instead.
				ExitWindowsDemo.Visibility = Visibility.Collapsed;
				this.XboxAStart.Visibility = Visibility.Visible;
				break;
			}
		}

		/// <summary>
		/// Looks up the "Group" template named listName, reads its "Items" value and creates one
		/// GameObject per id, appending each to listCollection. The split drops empties, so "A,
		/// B,,C" yields A, B and C. Appending means a second call for the same list would add
		/// duplicates.
		/// </summary>
		private void LoadShopList(string listName,List<GameObject> listCollection){
			XmlData list=AppData.Templates.FindTemplate("Group",listName);
			string folder = list.GetValue("Items");
			// Splits on commas and spaces.
			string[] folders = folder.Split(new char[]{','," ".ToCharArray()[0]}, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < folders.Length; i++) {
				GameObject g=AppData.Templates.CreateGameObject (folders [i]);
				listCollection.Add(g);
			}
		}

		/// <summary>
		/// Zero opacity restarts the staggered fade-in that UpdateShopItemsForHero runs on the
		/// rows.
		/// </summary>
		private void ResetShopItemsAnimation(){
			for (int i = 0; i < ShopPanelList.Children.Count; i++) {
					Grid g=ShopPanelList.Children[i] as Grid;
					g.Opacity=0;
			}
		}

		/// <summary>
		/// Runs every village frame. Selling takes the row count from the current hero's own items
		/// and leaves listSource null; buying requires the shop canvas and row list to be visible
		/// and picks the merchant's list from npc. In any other case the rows are reset to
		/// transparent so they fade in afresh next time the shop opens.
		/// </summary>
		private void UpdateShopItemsForHero(VillageNpcConversationId npc,float elapsedTime){
			List<GameObject> listSource = null;
			int listCount = 0;
			if (IsSellingGoods) {
				listCount=AppData.Session.HeroRefs[HeroIndexShoping].Items.Count;
			} else if(npc == VillageNpcConversationId.Blacksmith && ShopCanvas.Visibility == Visibility.Visible && ShopPanelList.Visibility==Visibility.Visible){
				listSource=BlacksmithShopList;
				listCount = listSource.Count;
			} else if (npc == VillageNpcConversationId.Magician && ShopCanvas.Visibility == Visibility.Visible && ShopPanelList.Visibility==Visibility.Visible) {
				listSource=MagicianShopList;
				listCount = listSource.Count;
			} else if (npc == VillageNpcConversationId.Alchemist && ShopCanvas.Visibility == Visibility.Visible && ShopPanelList.Visibility==Visibility.Visible) {
				listSource=AlchemistShopList;
				listCount = listSource.Count;
			} else{
				ResetShopItemsAnimation();
				return;
			}

			// There are only as many rows as child grids, e.g. 12 items with 8 rows shows 8.
			if (listCount > ShopPanelList.Children.Count) {
				listCount = ShopPanelList.Children.Count;
			}
			ClassPowersLine.Visibility=Visibility.Collapsed;
			ClassPowersText.Visibility=Visibility.Collapsed;
			List<GameObject> normalItems=new List<GameObject>();
			List<GameObject> specialItems=new List<GameObject>();
			
			//add special powers at the end
			if(!IsSellingGoods){
				for (int i = 0; i < listCount; i++) {
					if (listSource[i].GetComponent<SpecialPowerComponent> ().IsBulk && listSource[i].GetComponent<SpecialPowerComponent> ().LearnHero == AppData.Session.HeroRefs [HeroIndexShoping].Id) {
						specialItems.Add (listSource [i]);
					} else {
						normalItems.Add (listSource [i]);
					}
				}
				listSource.Clear();
				if(normalItems.Count>0)listSource.AddRange (normalItems);
				if(specialItems.Count>0){
					listSource.AddRange (specialItems);
				}
			}
			
			// Rows past the item count are hidden and made transparent.
			for (int i = listCount; i < ShopPanelList.Children.Count; i++) {
				ShopPanelList.Children[i].Visibility=Visibility.Collapsed;
				ShopPanelList.Children[i].Opacity=0;
			}
			// The margin is reset to zero on every frame so the 70-unit gap added below does not
			// build up.
			for (int i = 0; i < listCount; i++) {
				Grid g=ShopPanelList.Children[i] as Grid;
				g.Margin=new Thickness(0,0,0,0);
				// While the confirmation panel is open, rows already collapsed are left alone so
				// they don't reappear behind it.
				if(ConfirmPurchaseCanvas.Visibility==Visibility.Visible && g.Visibility==Visibility.Collapsed){
					//do nothing
				} else{
					// Staggered fade: a row grows by 2 opacity per second but starts only when the
					// previous row has reached 0.4. Row 0 gets there after 0.2 s, so rows start
					// about 0.2 s apart. Returning here ends the whole update for this frame,
					// leaving later rows untouched.
					if(i==0 || ( i>0 && ShopPanelList.Children[i-1].Opacity>=0.4f )){
						g.Opacity+=elapsedTime*2;
					}else{
						return;
					}
					g.Visibility=Visibility.Visible;
					Border b=g.Children[0] as Border;
					TextBlock text1=g.Children[1] as TextBlock;
					TextBlock text2=g.Children[2] as TextBlock;
					
					float opacity=1.0f;
					GameObject go=null;
					
					// Selling rows carry the hero's ItemHolder in the Border's Tag; the click
					// handler casts it back as ItemHolder in this mode.
					if(IsSellingGoods){
						go=AppData.Session.HeroRefs[HeroIndexShoping].Items[i].Object;
						b.Tag=AppData.Session.HeroRefs[HeroIndexShoping].Items[i];
						text1.Text=go.DisplayName;
						if(go.GetComponent<SpecialPowerComponent>().IsBulk==true){
							// A stack of 9 counts as full and is priced at the item's whole Gold.
							// Partial stacks are priced per charge with integer division: Gold 100
							// with 4 charges gives 100/9 = 11, times 4 = 44.
							if(AppData.Session.HeroRefs[HeroIndexShoping].Items[i].Stack==9){
								text1.Text+=" (FULL)";
								text2.Text=go.GetComponent<SpecialPowerComponent>().Gold.ToString();
							}else{
								text1.Text+=" (x"+AppData.Session.HeroRefs[HeroIndexShoping].Items[i].Stack+")";
								int value=go.GetComponent<SpecialPowerComponent>().Gold/9;
								value*=AppData.Session.HeroRefs[HeroIndexShoping].Items[i].Stack;
								text2.Text=value.ToString();
							}
						}else{
							text2.Text=go.GetComponent<SpecialPowerComponent>().Gold.ToString();
						}
					}else{
						// Buying rows carry the template GameObject in the Tag. The name gets "
						// (FULL)" at 9 or more charges on the hero and " (xN)" for 1 to 8 charges.
						go=listSource[i];
						b.Tag=listSource[i];
						text1.Text=go.DisplayName;
						int charges = AppSupportFunctions.GetChargesForItemOnHero (go.Id,AppData.Session.HeroRefs [HeroIndexShoping]);
						if (charges >= 9) {
							text1.Text+=" (FULL)";
						} else if (charges > 0) {
							text1.Text+=" (x"+charges+")";
						}
						text2.Text=go.GetComponent<SpecialPowerComponent>().Gold.ToString();
						//add classpower text
						if(go.GetComponent<SpecialPowerComponent>().IsBulk && i==normalItems.Count){
							g.Margin=new Thickness(0, 70, 0, 0); 
							ClassPowersText.Visibility=Visibility.Visible;
							float fontScaleFactor = 1.0f;
							if (AppData.SettingsId == HardwareSettings.IPhone) {
								g.Margin*=AppConstants.InterfaceScaleFactor;
								fontScaleFactor = AppConstants.InterfaceScaleFactor;
							}
							ClassPowersText.Margin=new Thickness(179*fontScaleFactor, fontScaleFactor*40+ ( i*g.Height)+ShopPanelList.Margin.Top, 0, 0);
							ClassPowersLine.Margin=new Thickness(55*fontScaleFactor, fontScaleFactor*65+(i*g.Height)+ShopPanelList.Margin.Top, 0, 0);
							ClassPowersLine.Visibility=Visibility.Visible;
						}
					}
									
					// The price turns red when the party can't afford it, but only while buying.
					text1.Foreground=GameControl.OrangeBrush;
					if(go.GetComponent<SpecialPowerComponent>().Gold>AppData.Session.PartyGold && !IsSellingGoods){
						text2.Foreground=GameControl.RedBrush;
					}else{
						text2.Foreground=GameControl.WhiteBrush;
					}
						PresentatorHelpers.LoadImage(((b.Child as Border).Background as ImageBrush),go.Image);

					// Name colour shows who may use the item: red if it is tied to another hero,
					// purple for bulk items the hero can learn, orange otherwise. The click
					// handler reads the red brush back by reference to refuse the purchase, so the
					// two must use the same GameControl.RedBrush.
					if(!IsSellingGoods){
						//update the stack
						int gearLevelcount=0;
						for (int j = 0; j < AppData.Session.HeroRefs[HeroIndexShoping].Items.Count; j++)
						{
							if(AppData.Session.HeroRefs[HeroIndexShoping].Items[j].Object.Id==listSource[i].Id){
								gearLevelcount=AppData.Session.HeroRefs[HeroIndexShoping].Items[j].Stack;
							}
						}
						//color item based on who wears it
						string require=listSource[i].GetComponent<SpecialPowerComponent>().LearnHero;
						if(require!=null && require!=AppData.Session.HeroRefs[HeroIndexShoping].Id){
							text1.Foreground=GameControl.RedBrush;
						}else{
							text1.Foreground=GameControl.OrangeBrush;
							if(listSource[i].GetComponent<SpecialPowerComponent>().IsBulk){
								text1.Foreground=GameControl.PurpleBrush;
							}
						}
					}
					// Clamps the faded-in opacity at 1.
					if(g.Opacity>=opacity)
						g.Opacity=opacity;
				}
			}
		}
		/// <summary>
		/// Every click is ignored while the black screen is visible with any opacity, which blocks
		/// input during fades. The branches below are picked by comparing sender against known
		/// elements in order, so the first match wins.
		/// </summary>
		public void OnTextButtonClick(object sender, MouseButtonEventArgs e) {
			if (App.Singleton.MainPage.BlackScreen.Opacity > 0 && App.Singleton.MainPage.BlackScreen.Visibility==Visibility.Visible) {
				return;
			}
			// Closing the shop puts the animator back at its maximum before clearing the
			// conversation.
			if (sender == this.closeShopTextButton) {
				this.Animator.PlayToMax();
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				EndConversation();
			}else if(sender==shopHero0){
				HeroIndexShoping=0;
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
				ShopPanelList.Visibility=Visibility.Visible;
			}else if(sender==shopHero1){
				HeroIndexShoping=1;
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
				ShopPanelList.Visibility=Visibility.Visible;
			}else if(sender==shopHero2){
				HeroIndexShoping=2;
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
				ShopPanelList.Visibility=Visibility.Visible;
			}else if(sender == buyFullVersionButton){
				PresentatorHelpers.BuyNow();
			}else if (sender == this.acceptMissionButton.Children [0]) {
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
				switch (this.ConversationId) {
				// Opening a shop switches to buying, swaps the dialogue buttons for the shop
				// canvas and collapses every row. UpdateShopItemsForHero makes the rows visible
				// again one by one as they fade in.
				case VillageNpcConversationId.Alchemist:
					IsSellingGoods=false;
					this.acceptMissionButton.Visibility = Visibility.Collapsed;
					this.cancelMissionButton.Visibility = Visibility.Collapsed;
					this.adviceButton.Visibility = Visibility.Collapsed;
					this.closeShopTextButton.Parent.Visibility = Visibility.Visible;
					this.ShopCanvas.Visibility = Visibility.Visible;
					ShopPanelList.Visibility=Visibility.Visible;
					this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
					for (int i = 0; i < ShopPanelList.Children.Count; i++) {
						ShopPanelList.Children[i].Visibility=Visibility.Collapsed;
					}
					this.Animator.PlayToMin();
					break;
				case VillageNpcConversationId.Blacksmith:
					IsSellingGoods=false;
					this.acceptMissionButton.Visibility = Visibility.Collapsed;
					this.cancelMissionButton.Visibility = Visibility.Collapsed;
					this.adviceButton.Visibility = Visibility.Collapsed;
					this.closeShopTextButton.Parent.Visibility = Visibility.Visible;
					ShopPanelList.Visibility=Visibility.Visible;
					this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
					this.ShopCanvas.Visibility = Visibility.Visible;
					for (int i = 0; i < ShopPanelList.Children.Count; i++) {
						ShopPanelList.Children[i].Visibility=Visibility.Collapsed;
					}
					this.Animator.PlayToMin();
					break;
				case VillageNpcConversationId.Magician:
					IsSellingGoods=false;
					this.acceptMissionButton.Visibility = Visibility.Collapsed;
					this.cancelMissionButton.Visibility = Visibility.Collapsed;
					this.adviceButton.Visibility = Visibility.Collapsed;
					this.closeShopTextButton.Parent.Visibility = Visibility.Visible;
					ShopPanelList.Visibility=Visibility.Visible;
					this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
					this.ShopCanvas.Visibility = Visibility.Visible;
					for (int i = 0; i < ShopPanelList.Children.Count; i++) {
						ShopPanelList.Children[i].Visibility=Visibility.Collapsed;
					}
					this.Animator.PlayToMin();
					break;
				// The old man's accept leads into the mission briefing conversation, whose own
				// accept is handled next.
				case VillageNpcConversationId.Oldman:
					BeginConversation (VillageNpcConversationId.OldmanNextMission, "Enter the dungeons and vanquish all our enemies that threaten the safety of our village.",true);
					break;
				// Accepting the mission marks the tutorial step, advances progress and leaves the
				// village. The live data is copied into the checkpoint variables before the two
				// disk saves run, then the screen fades to black and the game load starts.
				case VillageNpcConversationId.OldmanNextMission:
					AppData.Checkpoint.TutorialVillageAcceptedMission = true;
					AppData.Checkpoint.ProgressMeter++;
					AppData.Checkpoint.IsInVillage = false;
					AppData.Checkpoint.SaveLiveDataToVariables ();
					AppData.Checkpoint.SaveToDisk ();
					AppData.Checkpoint.SaveToDiskAfterVillage ();
					AppAudio.PlaySfx(SoundId.InterfaceClick);
					App.Singleton.MainPage.TurntoBlack(4.0f);
					PresentationData.State = PresentationStateId.FadeoutLoadGame;
					break;
				// A rest costs 140 gold and sets every hero's health to 1 + their Life attribute.
				// The night-to-day effect then waits for the black screen in UpdateCutscene.
				case VillageNpcConversationId.Tavern:
					if (AppData.Session.PartyGold < 140) {
						TextTyper.Start("\"You don't have enough gold!\"");
					} else {
						for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
							AppData.Session.HeroRefs [i].Health = 1 + AppSupportFunctions.GetAttributeValueFromMapObject (AttributeId.Life, AppData.Session.HeroRefs [i]);
						AppData.Session.PartyGold -= 140;
						IsPlayingNightDayEffect = true;
						EndConversation ();
						App.Singleton.MainPage.TurntoBlack (2.0f);
					}
					break;
				}
			} else if (sender == this.adviceButton.Children [0]) {
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				switch (this.ConversationId) {
				case VillageNpcConversationId.Alchemist:
				case VillageNpcConversationId.Blacksmith:
				case VillageNpcConversationId.Magician:
					IsSellingGoods=true;
					this.acceptMissionButton.Visibility = Visibility.Collapsed;
					this.cancelMissionButton.Visibility = Visibility.Collapsed;
					this.adviceButton.Visibility = Visibility.Collapsed;
					this.closeShopTextButton.Parent.Visibility = Visibility.Visible;
					ShopPanelList.Visibility=Visibility.Visible;
					this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
					this.ShopCanvas.Visibility = Visibility.Visible;
					for (int i = 0; i < ShopPanelList.Children.Count; i++) {
						ShopPanelList.Children[i].Visibility=Visibility.Collapsed;
					}
					this.Animator.PlayToMin();
					break;
				// Picks a random tip index from Next(0, 13) and replies through BeginConversation,
				// which resets the buttons for another choice.
				case VillageNpcConversationId.Oldman:
					if (AppData.Checkpoint != null) AppData.Checkpoint.TutorialVillageAcceptedAdvice = true;
					int r = AppHelpers.Random.Next (0, 13);
					if(r==0)BeginConversation (VillageNpcConversationId.Oldman, "I could give you some advice but you would't know what to do with it...", true);
					else if (r == 1)BeginConversation (VillageNpcConversationId.Oldman, "Make sure you stock up on potions before heading down to the dungeons, otherwise you might not make it back!", true);
					else if (r == 2)BeginConversation (VillageNpcConversationId.Oldman, "Use your spells wisely to get out of difficult situations!", true);
					else if (r == 3)BeginConversation (VillageNpcConversationId.Oldman, "Ideally you would want to purchase all equipment and spells, before going to the dungeons!", true);
					else if (r == 4)BeginConversation (VillageNpcConversationId.Oldman, "End your movement by standing next to a closed door, only open at the beggining of the next turn. This will catch monster on sleep and will let you have first attack!", true);
					else if (r == 5)BeginConversation (VillageNpcConversationId.Oldman, "Always maximize your movement points every turn and move as far as the green-dots show you!", true);
					else if (r == 6)BeginConversation (VillageNpcConversationId.Oldman, "Rest at the tavern before you go out there, you will start your next mission with +1 health bonus!", true);
					else if (r == 7)BeginConversation (VillageNpcConversationId.Oldman, "The dwarf is excellent at defending, in difficult battles or when exploring a room, send him in first!", true);
					else if (r == 8)BeginConversation (VillageNpcConversationId.Oldman, "The barbarian is very strong at attacking but is very weak at magic!", true);
					else if (r == 9)BeginConversation (VillageNpcConversationId.Oldman, "The wizard is weak and must never come face to face with an enemy, use his ranged attack and powerfull spells to your advantage!", true);
					else if (r == 10)BeginConversation (VillageNpcConversationId.Oldman, "Some maps are very difficult to finish without using the door strategy or the dwarf first in strategy!", true);
					else if (r == 11)BeginConversation (VillageNpcConversationId.Oldman, "If you found this tip usefull give us a 5 star rating!", true);
					break;
				case VillageNpcConversationId.Tavern:
					int q = AppHelpers.Random.Next (0, 1);
					if(q==0) BeginConversation (VillageNpcConversationId.Tavern, "Perhaps you should focus on saving us from the evil sorcerer and his minions..", true);
					break;
				}
			}else if (sender == this.ExitWindowsDemo) {
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				PresentationData.State = PresentationStateId.FadeoutLoadMenu;
				App.Singleton.MainPage.TurntoBlack(4.0f);
			} else if (sender == this.cancelMissionButton.Children [0]) {
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				EndConversation();
			} else if (sender == this.HeroIntroAccepText) {
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				AppData.Checkpoint = null;
				App.Singleton.MainPage.TurntoBlack(4.0f);
				PresentationData.State = PresentationStateId.FadeoutLoadGame;
			}else if(sender == this.VillageShopInterfaceCloseButton){
				return;
			}else if(sender==canceBuySellButton.Children[0]){
				this.ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
				TextTyper.Start("\"Is there anything else i can do for you?\"");
				AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
				ResetShopItemsAnimation();
				ShopPanelList.Visibility=Visibility.Visible;
			}
			else if(sender==buySellItemButton.Children[0]){
				AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
				if(IsSellingGoods){
					ItemHolder go=(buySellItemButton.Tag as ItemHolder);
					TextTyper.Start("\"Thank you for doing business, is there anything else you would like?!\"");
					AppFunctionsManager.SellItem(AppData.Session.HeroRefs[HeroIndexShoping],go);
					ResetShopItemsAnimation();
					ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
					ShopPanelList.Visibility=Visibility.Visible;
				}else{
					GameObject go=(buySellItemButton.Tag as GameObject);

						// Checks run in order: gold, the 9-charge cap, then the 6-slot cap for a
						// new item. A hero holding 6 items can still top up an item they already
						// carry (3 charges, for example), since the slot check applies only when
						// the charges are 0.
						if (AppData.Session.PartyGold < go.GetComponent<SpecialPowerComponent>().Gold) {
							TextTyper.Start("\"You don't have enough gold!\"");
						} else if(AppSupportFunctions.GetChargesForItemOnHero(go.Id, AppData.Session.HeroRefs[HeroIndexShoping])>=9){
							TextTyper.Start("\"You cannot carry any more of this item!\"");
						} else if (AppSupportFunctions.GetChargesForItemOnHero (go.Id, AppData.Session.HeroRefs [HeroIndexShoping]) == 0 
							&& AppData.Session.HeroRefs [HeroIndexShoping].Items.Count >= 6) {
							TextTyper.Start ("\"You can't carry any more powers or items!\"");
						} else {
							TextTyper.Start ("\"Thank you for doing business, is there anything else you would like?!\"");
							AppFunctionsManager.PurchaseItem (AppData.Session.HeroRefs [HeroIndexShoping], go);
							ResetShopItemsAnimation ();
						} 
						ConfirmPurchaseCanvas.Visibility = Visibility.Collapsed;
						ShopPanelList.Visibility=Visibility.Visible;
				}
			} else {
				// Row clicks count only while the confirmation is closed; the loop finds the row
				// Grid that raised the event.
				if (ConfirmPurchaseCanvas.Visibility == Visibility.Collapsed) {
					for (int i = 0; i < ShopPanelList.Children.Count; i++) {
						Grid g = ShopPanelList.Children [i] as Grid;
						Border b = g.Children [0] as Border;
						TextBlock text1 = g.Children [1] as TextBlock;
						
						if (sender == g) {
							AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
							if (IsSellingGoods) {
								ItemHolder go = (b.Tag as ItemHolder);
								TextTyper.Start ("\"" + go.Object.Description + "\nWould you like to sell this?\"");
								PrepareToSellSelectedShopItem (go);
							} else {
								GameObject go = (b.Tag as GameObject);
								
								// Relies on the red brush that UpdateShopItemsForHero gives to
								// items tied to another hero.
								if (text1.Foreground == GameControl.RedBrush) {
									TextTyper.Start ("\"This character cannot use this item!\"");
									continue;
								}
								if (AppSupportFunctions.GetChargesForItemOnHero (go.Id, AppData.Session.HeroRefs [HeroIndexShoping]) >= 9) {
									TextTyper.Start ("\"You cannot carry any more of this item!\"");
								} else {
									TextTyper.Start ("\"" + go.Description + "\nWould you like to purchase this?\"");
									PrepareToBuySelectedShopItem (go);
								}
							}
							break;
						}
					}
				}

			}
		}
		
		/// <summary>
		/// Replaces the row list with the confirmation panel filled from the hero's item and
		/// relabels the action button. Storing the ItemHolder in the button's Tag is what the sell
		/// branch of the confirm click reads.
		/// </summary>
		private void PrepareToSellSelectedShopItem(ItemHolder gameObject){
			ClassPowersText.Visibility=Visibility.Collapsed;
			ClassPowersLine.Visibility=Visibility.Collapsed;
			ShopPanelList.Visibility=Visibility.Collapsed;
			TextTyper.Start(string.Format("\"Would you like to sell this item for {0} gold?\"", gameObject.Object.GetComponent<SpecialPowerComponent>().Gold));
			Grid purchaseCanvas=ConfirmPurchaseCanvas.Children[0] as Grid;
			PresentatorHelpers.LoadImage(((((purchaseCanvas.Children[0] as Border).Child) as Border).Background as ImageBrush), gameObject.Object.Image);
			(purchaseCanvas.Children[1] as TextBlock).Text = gameObject.Object.DisplayName;
			(purchaseCanvas.Children[2] as TextBlock).Text = gameObject.Object.GetComponent<SpecialPowerComponent>().Gold.ToString();
			ConfirmPurchaseCanvas.Visibility = Visibility.Visible;
			(buySellItemButton.Children[1] as TextBlock).Text = "Sell Item";
			buySellItemButton.Tag = gameObject;
		}
		
		/// <summary>
		/// Same as the sell preparation but for a template GameObject. Unlike selling, it types no
		/// price prompt, because the row click has already shown the description.
		/// </summary>
		private void PrepareToBuySelectedShopItem(GameObject gameObject){
			ClassPowersText.Visibility=Visibility.Collapsed;
			ClassPowersLine.Visibility=Visibility.Collapsed;
			ShopPanelList.Visibility=Visibility.Collapsed;
			Grid purchaseCanvas=ConfirmPurchaseCanvas.Children[0] as Grid;
			PresentatorHelpers.LoadImage(((((purchaseCanvas.Children[0] as Border).Child) as Border).Background as ImageBrush), gameObject.Image);
			(purchaseCanvas.Children[1] as TextBlock).Text = gameObject.DisplayName;
			(purchaseCanvas.Children[2] as TextBlock).Text = gameObject.GetComponent<SpecialPowerComponent>().Gold.ToString();
			ConfirmPurchaseCanvas.Visibility = Visibility.Visible;
			(buySellItemButton.Children[1] as TextBlock).Text="Buy Item";
			buySellItemButton.Tag = gameObject;
		}
		
		public CyroRix.SmoothLerpAnimatorMinusToPlus Animator = new CyroRix.SmoothLerpAnimatorMinusToPlus (360);
		/// <summary>
		/// Per-frame entry: the cutscene update runs first, then the outline pulse, the animator
		/// step and the shop cooldown.
		/// </summary>
		public void UpdateVisuals(float timeElapsed, float timeElapsedStart) {
			this.UpdateCutscene(timeElapsed, timeElapsedStart);
			// Centres the outline horizontally in unscaled units: width 1600 with
			// ScaleFactorReverse 0.8 gives 1280, and a 1000-wide image gets left (1280 - 1000) / 2
			// = 140.
			Canvas.SetLeft(villageBackgroundOutline, ((float)this.ActualWidth  * Application.Current.ScaleFactorReverse - villageBackground.Width) / 2.0f);
			OultineAlphaAnimation += OutlineAlphaAnimationSpeed * timeElapsed*1.25f;
			if (OultineAlphaAnimation >= 0.8f) {
				OultineAlphaAnimation = 0.8f;
				OutlineAlphaAnimationSpeed = -1;
			} else if (OultineAlphaAnimation <= 0.0f) {
				OultineAlphaAnimation = 0.0f;
				OutlineAlphaAnimationSpeed = 1;
			}
			villageBackgroundOutline.Opacity = OultineAlphaAnimation;
			// The NPC highlight canvases pulse together with the outline.
			this.VillageSelectStoryNPCCanvas.Opacity = OultineAlphaAnimation;
			this.VillageSelectTavernNPCCanvas.Opacity = OultineAlphaAnimation;
			this.VillageSelectBlacksmithNPCCanvas.Opacity = OultineAlphaAnimation;
			this.VillageSelectSpellsNPCCanvas.Opacity = OultineAlphaAnimation;
			this.VillageSelectAlchemistNPCCanvas.Opacity = OultineAlphaAnimation;
			Animator.Update (timeElapsed, timeElapsedStart);
			// The countdown clamps at 0 so the next frame can take the "== 0" branch and return to
			// idle.
			if(ShopCooldown>0){
				ShopCooldown -=timeElapsed;
				if(ShopCooldown<0)ShopCooldown=0;
				for (int i = 0; i < ShopPanelList.Children.Count; i++) {
					Grid g=ShopPanelList.Children[i] as Grid;
					g.Opacity=0.5f;
				}
			}else if(ShopCooldown==0){
				ShopCooldown=-1;
			}
		}
		
		public void OnAppKeyDown(UnityEngine.KeyCode key) {
			
		}
		public void OnAppKeyUp(UnityEngine.KeyCode key) {
			
		}
		public void OnLeftButtonDown(MouseButtonEventArgs e) {
			
		}
		
		//NPC stuff
		public void HideAllCommonVillageControls(){
			this.closeShopTextButton.Parent.Visibility = Visibility.Collapsed;
			this.VillageTalkGrid.Visibility = Visibility.Collapsed;
			this.acceptMissionButton.Visibility = Visibility.Collapsed;
			this.cancelMissionButton.Visibility = Visibility.Collapsed;
			this.talkTrianglePointer.Visibility = Visibility.Collapsed;
			this.adviceButton.Visibility = Visibility.Collapsed;
			this.ShopCanvas.Visibility = Visibility.Collapsed;
			ShopPanelList.Visibility=Visibility.Visible;
			HeroItemsCanvas.Visibility=Visibility.Collapsed;
		}
		
		/// <summary>
		/// ConversationId None is what the tutorial logic and the accept button read as "no one
		/// selected".
		/// </summary>
		public void EndConversation() {
			HideAllCommonVillageControls();
			this.ConversationId = VillageNpcConversationId.None;
			ConfirmPurchaseCanvas.Visibility=Visibility.Collapsed;
			IsSellingGoods=false;
		}
		
		/// <summary>
		/// Types the line in quotes and places the speech balloon at a fixed margin for each NPC;
		/// None keeps the previous margin. The tail is shifted sideways by balloonDistOffset and
		/// dropped below the balloon by Height / 1.9, so for the alchemist with a 38-high tail its
		/// bottom margin is 224 - 20 = 204.
		/// </summary>
		public void VillageNPCTalk(VillageNpcConversationId npcId, string text) {
			TextTyper.Start("\"" + text + "\"");
			float balloonDistOffset = 0;
			switch (npcId) {
			case VillageNpcConversationId.Alchemist:
				this.VillageTalkGrid.Margin = new Thickness(593, 0, 0, 224);
				balloonDistOffset = 110;
				break;
			case VillageNpcConversationId.Blacksmith:
				this.VillageTalkGrid.Margin = new Thickness(81, 0, 0, 299);
				break;
			case VillageNpcConversationId.Magician:
				this.VillageTalkGrid.Margin = new Thickness(432, 0, 0, 256);
				break;
			case VillageNpcConversationId.None:
				break;
			case VillageNpcConversationId.Oldman:
				this.VillageTalkGrid.Margin = new Thickness(-545, 0, 0, 213);
				balloonDistOffset = -50;
				break;
			case VillageNpcConversationId.OldmanNextMission:
				this.VillageTalkGrid.Margin = new Thickness(-545, 0, 0, 213);
				balloonDistOffset = -50;
				break;
			case VillageNpcConversationId.Tavern:
				this.VillageTalkGrid.Margin = new Thickness(-432, 0, 0, 426);
				break;
			}
			this.talkTrianglePointer.Visibility = Visibility.Visible;
			talkTrianglePointer.Margin = new Thickness(this.VillageTalkGrid.Margin.Left + balloonDistOffset, VillageTalkGrid.Margin.Top, VillageTalkGrid.Margin.Right, this.VillageTalkGrid.Margin.Bottom - this.talkTrianglePointer.Height / 1.9f);
			this.VillageTalkGrid.Visibility = Visibility.Visible;
		}
		/// <summary>
		/// ConversationId is set before the controls are hidden so later clicks dispatch on the new
		/// id. Accept and cancel are shown and relabelled for each NPC; the advice button is shown
		/// for every case except None and OldmanNextMission. showButtons false hides all three
		/// afterwards.
		/// </summary>
		public void BeginConversation(VillageNpcConversationId id, string text, bool showButtons) {
			this.ConversationId = id;
			HideAllCommonVillageControls();
			VillageNPCTalk(id, text);
			acceptMissionButton.Visibility = Visibility.Visible;
			adviceButton.Visibility = Visibility.Collapsed;
			cancelMissionButton.Visibility = Visibility.Visible;
			switch (id) {
			case VillageNpcConversationId.Alchemist:
				adviceButton.Visibility = Visibility.Visible;
				((TextBlock)acceptMissionButton.Children[1]).Text = "Browse Potions";
				((TextBlock)adviceButton.Children[1]).Text = "Sell Goods";
				((TextBlock)cancelMissionButton.Children[1]).Text = "See you later";break;
			case VillageNpcConversationId.Blacksmith:
				adviceButton.Visibility = Visibility.Visible;
				((TextBlock)acceptMissionButton.Children[1]).Text = "Show me your equipment";
				((TextBlock)adviceButton.Children[1]).Text = "Sell Goods";
				((TextBlock)cancelMissionButton.Children[1]).Text = "Perhaps later";
				break;
			case VillageNpcConversationId.Magician:
				adviceButton.Visibility = Visibility.Visible;
				((TextBlock)acceptMissionButton.Children[1]).Text = "Teach me";
				((TextBlock)adviceButton.Children[1]).Text = "Sell Goods";
				((TextBlock)cancelMissionButton.Children[1]).Text = "I will come again";
				break;
			case VillageNpcConversationId.None:
				break;
			case VillageNpcConversationId.Oldman:
				adviceButton.Visibility = Visibility.Visible;
				((TextBlock)acceptMissionButton.Children[1]).Text = "Tell me about my next mission";
				((TextBlock)cancelMissionButton.Children[1]).Text = "I will be back later";
				((TextBlock)adviceButton.Children[1]).Text = "Need advice!";
				break;
			case VillageNpcConversationId.OldmanNextMission:
				((TextBlock)acceptMissionButton.Children[1]).Text = "I understand the evil i will face";
				((TextBlock)cancelMissionButton.Children[1]).Text = "I am not ready yet";
				break;
			case VillageNpcConversationId.Tavern:
				adviceButton.Visibility = Visibility.Visible;
				((TextBlock)acceptMissionButton.Children[1]).Text = "I can use a good nights rest";
				((TextBlock)adviceButton.Children[1]).Text = "Lets get drunk!";
				((TextBlock)cancelMissionButton.Children[1]).Text = "I don't need it";
				break;
			}
			
			if (!showButtons) {
				acceptMissionButton.Visibility = Visibility.Collapsed;
				adviceButton.Visibility = Visibility.Collapsed;
				cancelMissionButton.Visibility = Visibility.Collapsed;
			}
			Animator.PlayToMax();
		}
		
		/// <summary>
		/// Shows an old man line without changing ConversationId or the button labels, and types
		/// the text without added quotes.
		/// </summary>
		public void TalkOldMan(string text, bool useMissionButtons) {
			HideAllCommonVillageControls();
			TextTyper.Start(text);
			this.VillageTalkGrid.Visibility = Visibility.Visible;
			this.VillageTalkGrid.Margin = new Thickness(-545, 0, 0, 213);
			float balloonDistOffset = -50;
			if (useMissionButtons) {
				this.acceptMissionButton.Visibility = Visibility.Visible;
				this.cancelMissionButton.Visibility = Visibility.Visible;
			}
			this.talkTrianglePointer.Visibility = Visibility.Visible;
			talkTrianglePointer.Margin = new Thickness(this.VillageTalkGrid.Margin.Left + balloonDistOffset, VillageTalkGrid.Margin.Top, VillageTalkGrid.Margin.Right, this.VillageTalkGrid.Margin.Bottom - this.talkTrianglePointer.Height / 1.9f);
		}
		
		public void OnDoubleLeftButtonUp(MouseButtonEventArgs e) {
		}
		/// <summary>
		/// OldmanNextMission does nothing here, since it is reached through the old man's accept
		/// button rather than a click on the scene.
		/// </summary>
		public void UserInteractWithNPC(VillageNpcConversationId id) {
			switch (id) {
			case VillageNpcConversationId.Alchemist:
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				BeginConversation (VillageNpcConversationId.Alchemist, "Welcome to our village stranger, my potions are full of exotic powers. Would you like to buy some?",true);
				break;
			case VillageNpcConversationId.Blacksmith:
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				BeginConversation (VillageNpcConversationId.Blacksmith, "I am Dargo the Blacksmith, i have fine weapons and armor that can aid you in your quest.", true);
				break;
			case VillageNpcConversationId.Magician:
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				BeginConversation (VillageNpcConversationId.Magician, "My arcane knowledge can teach you great things, come and learn from me and you will remember this day as the day you learned from Uril the greatest magician", true);
				break;
			case VillageNpcConversationId.Oldman:
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				BeginConversation (VillageNpcConversationId.Oldman, "Greetings old friend. Are you ready for your next adventure?", true);
				break;
			case VillageNpcConversationId.OldmanNextMission:
				break;
			case VillageNpcConversationId.Tavern:
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				BeginConversation (VillageNpcConversationId.Tavern, "One nights rest at the tavern and you will start your next mission with an extra health point my friend, only for the bargain price of 140 gold pieces.\nWhat do you say?", true);
				break;
			}
		}
		
		/// <summary>
		/// Does nothing while the pause grid is visible. Each NPC hotspot is a rectangle test on
		/// ScreenCoordinates with inclusive edges. The tests are independent, so overlapping
		/// hotspots would each start a conversation in turn and the last one would win. While a
		/// merchant shop is open, the old man and tavern hotspots are ignored.
		/// </summary>
		public void OnLeftButtonUp(MouseButtonEventArgs e) {
			if(App.Singleton.MainPage.pauseGrid.Visibility==Visibility.Visible)return;
			if (VillageScreen.Visibility == Visibility.Visible) {
				if (e.X >= VillageSelectStoryNPCCanvas.ScreenCoordinates.X && e.X <= VillageSelectStoryNPCCanvas.ScreenCoordinates.X + VillageSelectStoryNPCCanvas.ScreenCoordinates.Width && e.Y >= VillageSelectStoryNPCCanvas.ScreenCoordinates.Y && e.Y <= VillageSelectStoryNPCCanvas.ScreenCoordinates.Y + VillageSelectStoryNPCCanvas.ScreenCoordinates.Height) {
					if (ShopCanvas.Visibility == Visibility.Visible && (ConversationId == VillageNpcConversationId.Alchemist || ConversationId == VillageNpcConversationId.Magician || ConversationId == VillageNpcConversationId.Blacksmith)) {
						return;
					}
					UserInteractWithNPC(VillageNpcConversationId.Oldman);
				}
				if (e.X >= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.X && e.X <= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.X + VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Width && e.Y >= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Y && e.Y <= VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Y + VillageSelectBlacksmithNPCCanvas.ScreenCoordinates.Height) {
					UserInteractWithNPC(VillageNpcConversationId.Blacksmith);
				}
				if (e.X >= VillageSelectTavernNPCCanvas.ScreenCoordinates.X && e.X <= VillageSelectTavernNPCCanvas.ScreenCoordinates.X + VillageSelectTavernNPCCanvas.ScreenCoordinates.Width && e.Y >= VillageSelectTavernNPCCanvas.ScreenCoordinates.Y && e.Y <= VillageSelectTavernNPCCanvas.ScreenCoordinates.Y + VillageSelectTavernNPCCanvas.ScreenCoordinates.Height) {
					if (ShopCanvas.Visibility == Visibility.Visible && (ConversationId == VillageNpcConversationId.Alchemist || ConversationId == VillageNpcConversationId.Magician || ConversationId == VillageNpcConversationId.Blacksmith)) {
						return;
					}
					UserInteractWithNPC(VillageNpcConversationId.Tavern);
				}
				if (e.X >= VillageSelectSpellsNPCCanvas.ScreenCoordinates.X && e.X <= VillageSelectSpellsNPCCanvas.ScreenCoordinates.X + VillageSelectSpellsNPCCanvas.ScreenCoordinates.Width && e.Y >= VillageSelectSpellsNPCCanvas.ScreenCoordinates.Y && e.Y <= VillageSelectSpellsNPCCanvas.ScreenCoordinates.Y + VillageSelectSpellsNPCCanvas.ScreenCoordinates.Height) {
					UserInteractWithNPC(VillageNpcConversationId.Magician);
				}
				if (e.X >= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.X && e.X <= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.X + VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Width && e.Y >= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Y && e.Y <= VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Y + VillageSelectAlchemistNPCCanvas.ScreenCoordinates.Height) {
					UserInteractWithNPC(VillageNpcConversationId.Alchemist);
				}
			}
		}
		
		public void OnMouseMove(MouseButtonEventArgs e) {
			
		}
		public void OnRightButtonDown(MouseButtonEventArgs e) {
			
		}
		public void OnRightButtonUp(MouseButtonEventArgs e) {
			
		}
		
		/// <summary>
		/// All screens are collapsed first and the active one is re-shown, so a change to
		/// AppData.Cutscene takes effect on the next frame.
		/// </summary>
		public void UpdateCutscene(float timeElapsed, float timeElapsedStart) {


			HeroIntroScreen.Visibility = Visibility.Collapsed;
			DemoFinishedScreen.Visibility = Visibility.Collapsed;
			VillageScreen.Visibility = Visibility.Collapsed;
			FreeVersionCompleted.Visibility=Visibility.Collapsed;
			switch (AppData.Cutscene) {
			// The end image is centred the same way as the village background.
			case CutsceneId.FreeVersionCompleted:
				FreeVersionCompleted.Visibility=Visibility.Visible;
				Canvas.SetLeft(freeVersionCG, ((float)this.ActualWidth * Application.Current.ScaleFactorReverse - freeVersionCG.Width) / 2.0f);
				Canvas.SetTop(freeVersionCG, 0);
				MainMenu.CheckForMouseOverOrTouch(buyFullVersionButton,System.Windows.Controls.Color.FromArgb(255,255,128,0));
				buyFullGameAnimationText.Text=TextTyper.TextTyped;
				break;
			case CutsceneId.Village:
				// Hover checks run every frame, switching button text between WhiteText and
				// HighlightText.
				MainMenu.CheckForMouseOverOrTouchScaleEffect(closeShopTextButton);
				MainMenu.CheckForMouseOverOrTouchTextColorChange(acceptMissionButton.Children [0], acceptMissionButton.Children [1] as TextBlock, WhiteText, HighlightText);
				MainMenu.CheckForMouseOverOrTouchTextColorChange(adviceButton.Children [0], adviceButton.Children [1] as TextBlock, WhiteText, HighlightText);
				MainMenu.CheckForMouseOverOrTouchTextColorChange(cancelMissionButton.Children [0], cancelMissionButton.Children [1] as TextBlock, WhiteText, HighlightText);
				
				MainMenu.CheckForMouseOverOrTouchTextColorChange(buySellItemButton.Children [0], buySellItemButton.Children [1] as TextBlock, WhiteText, HighlightText);
				MainMenu.CheckForMouseOverOrTouchTextColorChange(canceBuySellButton.Children [0], canceBuySellButton.Children [1] as TextBlock, WhiteText, HighlightText);
				
				AnimationArrowY+=AnimationArrowSpeed*timeElapsed;
				if(AnimationArrowY>=5){
					AnimationArrowY=5;
					AnimationArrowSpeed=-40;
				}
				else if(AnimationArrowY<=-5){
					AnimationArrowY=-5;
					AnimationArrowSpeed=40;
				}
				
				// Tutorial priority. Until the disarm-traps spell is bought, and while the party
				// has at least 290 gold and is not selling, the arrow leads step by step: to the
				// Magician from any other conversation, then to the accept button, then to the
				// dwarf portrait, then to the spell row or the buy button. After that, until the
				// mission is accepted, it points at the old man and then at the accept button.
				TutorialPointer = VillageTutorialPointer.None;
				if(!AppData.Checkpoint.TutorialVillageBuyDisarmTraps && AppData.Session.PartyGold>=290 && !IsSellingGoods){
					if(ConversationId==VillageNpcConversationId.None || ConversationId!=VillageNpcConversationId.Magician){
						TutorialPointer = VillageTutorialPointer.Magician;
					}else if(ConversationId==VillageNpcConversationId.Magician && ShopCanvas.Visibility == Visibility.Collapsed){
						//magician selected
						TutorialPointer = VillageTutorialPointer.ActionButton;
					}else if(ConversationId==VillageNpcConversationId.Magician && AppData.Session.HeroRefs[HeroIndexShoping].Id !="DwarfHero" && ShopCanvas.Visibility == Visibility.Visible ){
						TutorialPointer = VillageTutorialPointer.HeroDwarf;
					}else if(ConversationId==VillageNpcConversationId.Magician && ShopCanvas.Visibility == Visibility.Visible ){
						//buy spell
						if(ConfirmPurchaseCanvas.Visibility==Visibility.Visible)TutorialPointer = VillageTutorialPointer.BuyItem;
						else TutorialPointer = VillageTutorialPointer.SpellDisarmTraps;
					}
				}else if(!AppData.Checkpoint.TutorialVillageAcceptedMission){
					if(ConversationId==VillageNpcConversationId.None){
						TutorialPointer = VillageTutorialPointer.Oldman;
					}else if(ConversationId==VillageNpcConversationId.Oldman || ConversationId==VillageNpcConversationId.OldmanNextMission){
						TutorialPointer = VillageTutorialPointer.ActionButton;
					}
				}
				
				if(TutorialPointer==VillageTutorialPointer.None){
					ArrowHelper.Visibility=Visibility.Collapsed;
				}else{	
					ArrowHelper.Visibility=Visibility.Visible;
					if(TutorialPointer == VillageTutorialPointer.Oldman){
						ArrowHelper.Margin=new Thickness(-598,261,0,0);
					}else if(TutorialPointer==VillageTutorialPointer.SpellDisarmTraps && ShopPanelList.Children[4].ScreenCoordinates.Width!=0){
						float distX=( (Application.Current.ScreenWidth/2) - ShopPanelList.Children[4].ScreenCoordinates.X - ShopPanelList.Children[4].ScreenCoordinates.Width/2)*Application.Current.ScaleFactorReverse;
						float distY=( (Application.Current.ScreenHeight/2) - ShopPanelList.Children[4].ScreenCoordinates.Y + ShopPanelList.Children[4].ScreenCoordinates.Height/2)*Application.Current.ScaleFactorReverse;
						ArrowHelper.Margin=new Thickness(-distX*2,-distY*2,0,0);
					}else if(TutorialPointer == VillageTutorialPointer.Magician){
						ArrowHelper.Margin=new Thickness(434,148,0,0);
					}else if(TutorialPointer == VillageTutorialPointer.HeroDwarf && ThirdHeroSelectCanvas.ScreenCoordinates.Width!=0){
						float distX=( (Application.Current.ScreenWidth/2) - ThirdHeroSelectCanvas.ScreenCoordinates.X - ThirdHeroSelectCanvas.ScreenCoordinates.Width/2)*Application.Current.ScaleFactorReverse;
						float distY=( (Application.Current.ScreenHeight/2) - ThirdHeroSelectCanvas.ScreenCoordinates.Y + ThirdHeroSelectCanvas.ScreenCoordinates.Height/2)*Application.Current.ScaleFactorReverse;
						ArrowHelper.Margin=new Thickness(-distX*2,-distY*2,0,0);
					}else if(TutorialPointer == VillageTutorialPointer.BuyItem && buySellItemButton.ScreenCoordinates.Width!=0){
						float distX=( (Application.Current.ScreenWidth/2) - buySellItemButton.ScreenCoordinates.X - buySellItemButton.ScreenCoordinates.Width/2)*Application.Current.ScaleFactorReverse;
						float distY=( (Application.Current.ScreenHeight/2) - buySellItemButton.ScreenCoordinates.Y + buySellItemButton.ScreenCoordinates.Height/2)*Application.Current.ScaleFactorReverse;
						ArrowHelper.Margin=new Thickness(-distX*2,-distY*2,0,0);
					}else if(TutorialPointer == VillageTutorialPointer.ActionButton && acceptMissionButton.ScreenCoordinates.Width!=0){
						float distX=( (Application.Current.ScreenWidth/2) - acceptMissionButton.ScreenCoordinates.X - acceptMissionButton.ScreenCoordinates.Width/2)*Application.Current.ScaleFactorReverse;
						float distY=( (Application.Current.ScreenHeight/2) - acceptMissionButton.ScreenCoordinates.Y + acceptMissionButton.ScreenCoordinates.Height/2)*Application.Current.ScaleFactorReverse;
						ArrowHelper.Margin=new Thickness(-distX*2,-distY*2,0,0);
					}
					else if(TutorialPointer == VillageTutorialPointer.AdviceButton && adviceButton.ScreenCoordinates.Width!=0){
						float distX=( (Application.Current.ScreenWidth/2) - adviceButton.ScreenCoordinates.X - adviceButton.ScreenCoordinates.Width/2)*Application.Current.ScaleFactorReverse;
						float distY=( (Application.Current.ScreenHeight/2) - adviceButton.ScreenCoordinates.Y + adviceButton.ScreenCoordinates.Height/2)*Application.Current.ScaleFactorReverse;
						ArrowHelper.Margin=new Thickness(-distX*2,-distY*2,0,0);
					}
					else{
						ArrowHelper.Visibility=Visibility.Collapsed;
					}
				}
				
				//update finger animation
				ArrowHelper.Margin=new Thickness(ArrowHelper.Margin.Left + 10 ,ArrowHelper.Margin.Top+AnimationArrowY,0,0);
				
				//UPDATING SHOP FADEIN
				if(ShopCanvas.Visibility == Visibility.Visible ){
					shopingBackgroundFade.Visibility=Visibility.Visible;
					shopingBackgroundFade.Opacity+=timeElapsed*6;
					if(shopingBackgroundFade.Opacity>=1.0f)shopingBackgroundFade.Opacity=1.0f;
				}else{
					shopingBackgroundFade.Opacity-=timeElapsed*8;
					if(shopingBackgroundFade.Opacity<=0){
						shopingBackgroundFade.Opacity=0;
						shopingBackgroundFade.Visibility=Visibility.Collapsed;
					}
				}
				
				//center screen background offset
				Canvas.SetLeft(villageBackground, ((float)this.ActualWidth * Application.Current.ScaleFactorReverse - villageBackground.Width) / 2.0f);
				Canvas.SetTop(villageBackground, 0);
				
				// Shows one portrait for each hero, so the party must not have more than three.
				// Backslashes become forward slashes, then the character at index 2 is replaced by
				// a backslash, e.g. "ab/cd.png" becomes "ab\cd.png".
				Image[] shopHeroItem={shopHero0,shopHero1,shopHero2};
				for (int i = 0; i < shopHeroItem.Length; i++)
					shopHeroItem[i].Visibility=Visibility.Collapsed;
				for (int i = 0; i < AppData.Session.HeroRefs.Count; i++) {
					shopHeroItem[i].Visibility=Visibility.Visible;
					string img=AppData.Session.HeroRefs[i].Image.Replace('\\','/');
					//process image
					img=img.Remove(2,1);
					img=img.Insert(2,"\\");
					shopHeroItem[i].Source.UriSource=new Uri(img,UriKind.RelativeOrAbsolute);
				}
				// Highlights the selected hero and moves the selection background and arrow to
				// fixed x positions, scaled by InterfaceScaleFactor under HardwareSettings.IPhone.
				shopHero0.IsHighlighted=false;
				shopHero1.IsHighlighted=false;
				shopHero2.IsHighlighted=false;
				if(HeroIndexShoping==0){
					shopHero0.IsHighlighted=true;
					shopHero0.HighlightedColor = System.Windows.Controls.Color.FromArgb(255,0,255,0);
					if(AppData.SettingsId==HardwareSettings.IPhone){
						SelectedShopCharacterBg.Margin =new Thickness(85*AppConstants.InterfaceScaleFactor, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
						SelectedShopCharacterArrow.Margin =new Thickness(108*AppConstants.InterfaceScaleFactor , SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
					}else{
						SelectedShopCharacterBg.Margin =new Thickness(85, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
						SelectedShopCharacterArrow.Margin =new Thickness(108 , SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
					}
				}else if(HeroIndexShoping==1){
					shopHero1.IsHighlighted=true;
					shopHero1.HighlightedColor = System.Windows.Controls.Color.FromArgb(255,0,255,0);
					if(AppData.SettingsId==HardwareSettings.IPhone){
						SelectedShopCharacterBg.Margin =new Thickness(154*AppConstants.InterfaceScaleFactor, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
						SelectedShopCharacterArrow.Margin =new Thickness(177*AppConstants.InterfaceScaleFactor , SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
					}else{
						SelectedShopCharacterBg.Margin =new Thickness(154, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
						SelectedShopCharacterArrow.Margin =new Thickness(177 , SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
					}
				}else if(HeroIndexShoping==2){
					shopHero2.IsHighlighted=true;
					shopHero2.HighlightedColor = System.Windows.Controls.Color.FromArgb(255,0,255,0);
					if(AppData.SettingsId==HardwareSettings.IPhone){
						SelectedShopCharacterBg.Margin =new Thickness(225*AppConstants.InterfaceScaleFactor, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
						SelectedShopCharacterArrow.Margin =new Thickness(248*AppConstants.InterfaceScaleFactor , SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
					}else{
						SelectedShopCharacterBg.Margin =new Thickness(225, SelectedShopCharacterBg.Margin.Top, SelectedShopCharacterBg.Margin.Right, SelectedShopCharacterBg.Margin.Bottom);
						SelectedShopCharacterArrow.Margin =new Thickness(248 , SelectedShopCharacterArrow.Margin.Top, SelectedShopCharacterArrow.Margin.Right, SelectedShopCharacterArrow.Margin.Bottom);
					}
				}
				for (int i = 0; i < ShopPanelList.Children.Count; i++)
					 MainMenu.CheckForMouseOverOrTouch(ShopPanelList.Children[i],System.Windows.Controls.Color.FromArgb(255,255,200,000));
				VillageScreen.Visibility = Visibility.Visible;
				
				// The tavern's farewell line waits until the fade to black is complete, then fades
				// back to white over 2.
				if (App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f && IsPlayingNightDayEffect) {
					IsPlayingNightDayEffect=false;
					VillageNPCTalk(VillageNpcConversationId.Tavern,"Thank you for staying and good luck to you!");
					App.Singleton.MainPage.TurntoWhite(2);
				}		
				gameGoldText.Text=AppData.Session.PartyGold.ToString();
				// The shop refresh runs last so it sees any visibility and hero changes made
				// earlier in this frame.
				UpdateShopItemsForHero(ConversationId,timeElapsed);
				break;
			case CutsceneId.GameCompleted:
				ThankyouPlaying.Visibility = Visibility.Collapsed;
				// Fills the height and sets the width to a 1.7775 aspect ratio, then centres it.
				eldBackground.Height = this.ActualHeight * Application.Current.ScaleFactorReverse;
				eldBackground.Width = eldBackground.Height * 1.7775f;
				Canvas.SetLeft(eldBackground, ((float)this.ActualWidth * Application.Current.ScaleFactorReverse - eldBackground.Width) / 2.0f);
				ExitWindowsDemo_Copy2.Text = (AppData.Session.TotalScore + AppData.Session.Score).ToString();
				
				DemoFinishedScreen.Visibility = Visibility.Visible;
				Canvas.SetLeft(ScrollFinishedGame, ((float)this.ActualWidth * Application.Current.ScaleFactorReverse - ScrollFinishedGame.Width) / 2.0f);
				
				// Once the scroll's top has passed -(Height - 1044), acceleration stops growing
				// and the scroll starts fading at 0.25 per second.
				bool update=false;
				if(ScrollFinishedGame.Top<=-(ScrollFinishedGame.Height-1044)){
					update=true;
				}else{
					GameComplatedAcceleration+=timeElapsed*0.1f;
					if(GameComplatedAcceleration>=1.0f)GameComplatedAcceleration=1.0f;
				}
			
				// Scrolls up at up to 70 units per second until the top reaches -(Height - 720),
				// then pins it there and fades in the thank-you text at 0.4 per second (2.5 s).
				// With Height 3000, the fade starts at -1956 and the scroll stops at -2280.
				if (ScrollFinishedGame.Top > -(ScrollFinishedGame.Height-720)) {
					Canvas.SetTop(ScrollFinishedGame, ScrollFinishedGame.Top - (GameComplatedAcceleration*70) * timeElapsed);
					ThankyouPlaying.Opacity = 0;
					if(update){
						ScrollFinishedGame.Opacity-=timeElapsed*0.25f;
						if(ScrollFinishedGame.Opacity<=0)ScrollFinishedGame.Opacity=0;
					}
					ThankyouPlaying.Visibility=Visibility.Collapsed;
				} else {
					Canvas.SetTop(ScrollFinishedGame, -(ScrollFinishedGame.Height-720));
					ThankyouPlaying.Visibility = Visibility.Visible;
					ThankyouPlaying.Opacity += timeElapsed * 0.4f;
					if (ThankyouPlaying.Opacity >= 1.0f) {
						ThankyouPlaying.Opacity = 1.0f;
					}
				}
				break;
			case CutsceneId.HeroIntro:
				Canvas.SetLeft(PaperBackgroundImage, ((float)this.ActualWidth * Application.Current.ScaleFactorReverse - PaperBackgroundImage.Width) / 2.0f);
				Canvas.SetTop(PaperBackgroundImage, 0);
				HeroIntroScreen.Visibility = Visibility.Visible;
				
				// Pulses the accept text opacity between 0.5 and 1.0.
				ButtonScaleAnimationValue +=ButtonScaleAnimationSpeed*timeElapsed;
				if(ButtonScaleAnimationValue>=0.5f){
					ButtonScaleAnimationValue=0.5f;
					ButtonScaleAnimationSpeed=-2.0f;
				}else if(ButtonScaleAnimationValue<=0){
					ButtonScaleAnimationValue=0;
					ButtonScaleAnimationSpeed=2.0f;
				}
				HeroIntroAccepText.Opacity=0.5f+ButtonScaleAnimationValue;
				break;
			case CutsceneId.MissionBriefing:
				break;
			case CutsceneId.AfterLongDayInDungeons:
				break;
			}
			
			// The typewriter advances after the switch on every cutscene; the balloon text copies
			// it only while the balloon is visible.
			this.TextTyper.Update (timeElapsed,timeElapsedStart);
			if(this.VillageTalkGrid.Visibility==Visibility.Visible){
				this.VillageTalkText.Text = this.TextTyper.TextTyped;
			}

		}
		
		public void UpdatePhase(float timeElapsed, float timeElapsedStart) {
			
		}
	}
}

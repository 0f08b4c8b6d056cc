#pragma warning disable 1591

namespace BelnoLix {
	
	
	/// <summary>
	///  Auto-generated class. Do not modify.
	/// </summary>
	public partial class Resource {
		
		public partial class Id {
			
			static Id() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			public const int abc_config_activityDefaultDur = 2131296256;
			
			public const int abc_config_activityShortDur = 2131296257;
			
			public const int app_bar_elevation_anim_duration = 2131296258;
			
			public const int bottom_sheet_slide_duration = 2131296259;
			
			public const int cancel_button_image_alpha = 2131296260;
			
			public const int config_tooltipAnimTime = 2131296261;
			
			public const int design_snackbar_text_max_lines = 2131296262;
			
			public const int design_tab_indicator_anim_duration_ms = 2131296263;
			
			public const int hide_password_duration = 2131296264;
			
			public const int mtrl_btn_anim_delay_ms = 2131296265;
			
			public const int mtrl_btn_anim_duration_ms = 2131296266;
			
			public const int mtrl_chip_anim_duration = 2131296267;
			
			public const int mtrl_tab_indicator_anim_duration_ms = 2131296268;
			
			public const int show_password_duration = 2131296269;
			
			public const int status_bar_notification_info_maxnum = 2131296270;
			
			static Integer() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Interpolator {
			
			public const int mtrl_fast_out_linear_in = 2131361792;
			
			public const int mtrl_fast_out_slow_in = 2131361793;
			
			public const int mtrl_linear = 2131361794;
			
			public const int mtrl_linear_out_slow_in = 2131361795;
			
			static Interpolator() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
		
		public class Layout {
			
			public const int AddPallet = 2131951616;
			
			public const int AdvanceSwap = 2131951617;
			
			public const int AdvanceSwapEditQty = 2131951618;
			
			public const int AdvanceSwapList = 2131951619;
			
			public const int CancelQty = 2131951620;
			
			public const int CatalogScreen = 2131951621;
			
			public const int CategoryListItemLayout = 2131951622;
			
			public const int CcForLocationMasterItem = 2131951623;
			
			public const int CheckInSiteRow = 2131951624;
			
			public const int CheckInSitesGroupRow = 2131951625;
			
			public const int CheckInventoryActivity = 2131951626;
			
			public const int CycleCountActivity = 2131951627;
			
			public const int CycleCountByLocationActivity = 2131951628;
			
			public const int CycleCountByLocationRowItem = 2131951629;
			
			public const int CycleCountByProductActivity = 2131951630;
			
			public const int CycleCountByProductLine = 2131951631;
			
			public const int CycleCountByProductLogLine = 2131951632;
			
			public const int DetailsRowUndoReceive = 2131951633;
			
			public const int DoubleText2 = 2131951634;
			
			public const int EditTextLayout = 2131951635;
			
			public const int EditTextQtyDialog = 2131951636;
			
			public const int EnterPickAmount = 2131951637;
			
			public const int FilterOrders = 2131951638;
			
			public const int FilterOrdersLayout = 2131951639;
			
			public const int FilterSiteCell = 2131951640;
			
			public const int FilterSiteLayout = 2131951641;
			
			public const int FinalizePackActivity = 2131951642;
			
			public const int FinalizePackItem = 2131951643;
			
			public const int LoadingLayout = 2131951644;
			
			public const int LocationsList = 2131951645;
			
			public const int LoginLayout = 2131951646;
			
			public const int MultipleShipDetailOperationLayout = 2131951647;
			
			public const int NewCategsLayout = 2131951648;
			
			public const int NewCheckInDetailListActivity = 2131951649;
			
			public const int NewCheckInDetailsView = 2131951650;
			
			public const int NewCheckInLayout = 2131951651;
			
			public const int NewCheckInventoryListItem = 2131951652;
			
			public const int NewCheckInventoryListItemInnerWHDetailItem = 2131951653;
			
			public const int NewItemReceiptActivity = 2131951654;
			
			public const int NewItemReceiptMasterDetail = 2131951655;
			
			public const int NewItemReceiptMasterDetailItem = 2131951656;
			
			public const int NewMainActivity = 2131951657;
			
			public const int NewPickOrderConfirmationBin = 2131951658;
			
			public const int NewPickProductOrderCell = 2131951659;
			
			public const int NewPickProductOrderDetailCell = 2131951660;
			
			public const int NewProductDetailsLayout = 2131951661;
			
			public const int NewReturnType = 2131951662;
			
			public const int NewTransferHistoryItemLayout = 2131951663;
			
			public const int NewTransferSummaryLayout = 2131951664;
			
			public const int NewVendorsActivityView = 2131951665;
			
			public const int NewlyCreatedProductLayout = 2131951666;
			
			public const int OrderPickUndo = 2131951667;
			
			public const int OrderPickUndoDetailsItem = 2131951668;
			
			public const int OrderPickUndoItem = 2131951669;
			
			public const int OrderReceiptItemsView = 2131951670;
			
			public const int OrderToRtvItemLayout = 2131951671;
			
			public const int POs_and_group_row = 2131951672;
			
			public const int PackDetailLayout = 2131951673;
			
			public const int PackModificationActivity = 2131951674;
			
			public const int PackModificationAddProductLayout = 2131951675;
			
			public const int PalletLocationView = 2131951676;
			
			public const int ParLevelFix = 2131951677;
			
			public const int PickDifferenceRow = 2131951678;
			
			public const int PickDifferencesSummary = 2131951679;
			
			public const int PickOrderConfirmation = 2131951680;
			
			public const int PickOrderConfirmationRowDetailItem = 2131951681;
			
			public const int PickOrderConfirmationRowSiteItem = 2131951682;
			
			public const int PickOrderConfirmationView = 2131951683;
			
			public const int PickPackSummaryRowDetailView = 2131951684;
			
			public const int PickPackSummaryRowView = 2131951685;
			
			public const int PickPackSummaryView = 2131951686;
			
			public const int PoHeaderListActivity = 2131951687;
			
			public const int PrintLabelRow = 2131951688;
			
			public const int PrintLabelTypeLayout = 2131951689;
			
			public const int PrintLocationLabelLayout = 2131951690;
			
			public const int PrintLocationLabelRow = 2131951691;
			
			public const int PrintLocationLabelRow1 = 2131951692;
			
			public const int ProductInInventoryParameterListItemLayout = 2131951693;
			
			public const int ProductListItem = 2131951694;
			
			public const int ProductListPaging = 2131951695;
			
			public const int ProductRelationshipListItemLayout = 2131951696;
			
			public const int ProductsToDistributeActivityRow = 2131951697;
			
			public const int PurchaseOrdersActivityRow = 2131951698;
			
			public const int QuantityTableLayout = 2131951699;
			
			public const int QuantityView = 2131951700;
			
			public const int RadioItem = 2131951701;
			
			public const int ReceiveReturnQtys = 2131951702;
			
			public const int ReceivingUndo = 2131951703;
			
			public const int ResetPasswordStep1 = 2131951704;
			
			public const int ResetPasswordStep2 = 2131951705;
			
			public const int ResetPasswordStep3ActivityLayout = 2131951706;
			
			public const int ReturnPack = 2131951707;
			
			public const int ReturnPackAddProduct = 2131951708;
			
			public const int ReturnPackItem = 2131951709;
			
			public const int ReturnPackRowLayout = 2131951710;
			
			public const int ReturnPackScreen = 2131951711;
			
			public const int RouteReturnByOrderDetail = 2131951712;
			
			public const int RouteReturnByOrderDetailItem = 2131951713;
			
			public const int RowLocateTote = 2131951714;
			
			public const int RowWarehouseReceiveSite = 2131951715;
			
			public const int SalesOrderShipSelactionActivityLayout = 2131951716;
			
			public const int SelectOrdersView = 2131951717;
			
			public const int SelectRouteRowView = 2131951718;
			
			public const int SetupPrinter = 2131951719;
			
			public const int SetupPrinterItem = 2131951720;
			
			public const int SetupScanner = 2131951721;
			
			public const int SetupSocketScanner = 2131951722;
			
			public const int SetupSocketScanner2 = 2131951723;
			
			public const int SetupSocketScanner3 = 2131951724;
			
			public const int ShipOrderItemsOrderRow = 2131951725;
			
			public const int ShipPackActivity = 2131951726;
			
			public const int ShipPackCellRow = 2131951727;
			
			public const int ShipSplit = 2131951728;
			
			public const int ShipViaLayout = 2131951729;
			
			public const int ShipViaListLayout = 2131951730;
			
			public const int ShipViaRowLayout = 2131951731;
			
			public const int ShipVia_Item_Layout = 2131951732;
			
			public const int ShipmentCellView = 2131951733;
			
			public const int ShipmentList = 2131951734;
			
			public const int ShipmentStatusCellRow = 2131951735;
			
			public const int ShippingSitesListLayout = 2131951736;
			
			public const int SiteItem = 2131951737;
			
			public const int SiteRowWithListView = 2131951738;
			
			public const int SitesHeader = 2131951739;
			
			public const int SitesLayout = 2131951740;
			
			public const int SitesListSectionsRow = 2131951741;
			
			public const int StageTote = 2131951742;
			
			public const int StartPrintLabel = 2131951743;
			
			public const int StartRouteReturnByOrderLayout = 2131951744;
			
			public const int StartRouteReturnByOrderRowLayout = 2131951745;
			
			public const int StartTransferHeaderRow = 2131951746;
			
			public const int StartTransferRow = 2131951747;
			
			public const int SwapSummaryItemLayout = 2131951748;
			
			public const int SwapSummaryLayout = 2131951749;
			
			public const int SwitchWarehouseLayout = 2131951750;
			
			public const int SwitchWarehouseRow = 2131951751;
			
			public const int TaskRowCycleCount = 2131951752;
			
			public const int TestActivity = 2131951753;
			
			public const int Transfer = 2131951754;
			
			public const int TransferHeader = 2131951755;
			
			public const int TransferProduct = 2131951756;
			
			public const int WarehousePackModificationLine = 2131951757;
			
			public const int add_inventory_view = 2131951758;
			
			public const int add_prod_picking_layout = 2131951759;
			
			public const int addproductdetail = 2131951760;
			
			public const int alertdialoglayout = 2131951761;
			
			public const int atItemReceiptRow = 2131951762;
			
			public const int atNewItemReceipt = 2131951763;
			
			public const int chekin_group_layout = 2131951764;
			
			public const int complete_scanner_list = 2131951765;
			
			public const int configurationLayout = 2131951766;
			
			public const int custom_mail_activity = 2131951767;
			
			public const int cycleCountSummaryActivity = 2131951768;
			
			public const int cycle_count_out_of_stock_activity = 2131951769;
			
			public const int cycle_count_out_of_stock_row = 2131951770;
			
			public const int cyclecount_order_row_column = 2131951771;
			
			public const int cyclecount_sku = 2131951772;
			
			public const int cyclecountlist = 2131951773;
			
			public const int cyclecountsummary_listitem = 2131951774;
			
			public const int cyclecountsummarydetail_listitem = 2131951775;
			
			public const int dialog_task_spinner_item = 2131951776;
			
			public const int filter_orders = 2131951777;
			
			public const int filter_return_by_shipment_layout = 2131951778;
			
			public const int group_grouplist_tax = 2131951779;
			
			public const int inventory_bin_row = 2131951780;
			
			public const int itemReceiptReasonLine = 2131951781;
			
			public const int loadSiteList = 2131951782;
			
			public const int loadSiteRow = 2131951783;
			
			public const int locationlist_listitem = 2131951784;
			
			public const int newPrintLabel = 2131951785;
			
			public const int newVendorListItemLayout = 2131951786;
			
			public const int newVendorListLayout = 2131951787;
			
			public const int new_order_list = 2131951788;
			
			public const int new_order_list_layout = 2131951789;
			
			public const int new_transfer_details = 2131951790;
			
			public const int newitemlistviewitem = 2131951791;
			
			public const int newitemlistviewitem2 = 2131951792;
			
			public const int newmultitemreceipt = 2131951793;
			
			public const int newmultitemreceiptdetail = 2131951794;
			
			public const int newmultitemreceiptdetail_l1 = 2131951795;
			
			public const int ordersToBeShipped = 2131951796;
			
			public const int packCancelItem = 2131951797;
			
			public const int packOrderDetailLayout = 2131951798;
			
			public const int packOrdersLayout = 2131951799;
			
			public const int packRow = 2131951800;
			
			public const int pack_detail_row = 2131951801;
			
			public const int pack_mod_product = 2131951802;
			
			public const int pack_modification_detail_line = 2131951803;
			
			public const int pack_modification_master_line = 2131951804;
			
			public const int palletListView = 2131951805;
			
			public const int palletRow = 2131951806;
			
			public const int pick_order_master = 2131951807;
			
			public const int picking_master = 2131951808;
			
			public const int pickorderfix_activity = 2131951809;
			
			public const int pickorderfix_row = 2131951810;
			
			public const int pickorderfix_subrow = 2131951811;
			
			public const int poHeaderDetailList = 2131951812;
			
			public const int poReceive = 2131951813;
			
			public const int poType = 2131951814;
			
			public const int poheader_simple_row = 2131951815;
			
			public const int poreceipsreason = 2131951816;
			
			public const int prodlin = 2131951817;
			
			public const int prodlinpo = 2131951818;
			
			public const int productImage = 2131951819;
			
			public const int prompt_quantity = 2131951820;
			
			public const int qty_single_ex_prompt = 2131951821;
			
			public const int radiobtn_layout_item = 2131951822;
			
			public const int receive_item_details = 2131951823;
			
			public const int receivingBinSitesRowLayout = 2131951824;
			
			public const int return_item_layout = 2131951825;
			
			public const int return_order_layout = 2131951826;
			
			public const int ruteoProductsLayoutMovil = 2131951827;
			
			public const int select_ship_via_item_layout = 2131951828;
			
			public const int select_ship_via_layout = 2131951829;
			
			public const int setup_scanner_step1 = 2131951830;
			
			public const int setup_scanner_step2 = 2131951831;
			
			public const int setup_scanner_step3 = 2131951832;
			
			public const int setup_scanner_step4 = 2131951833;
			
			public const int ship_order_detail_row_layout = 2131951834;
			
			public const int shiplist = 2131951835;
			
			public const int shiporder = 2131951836;
			
			public const int simple_picked_entry = 2131951837;
			
			public const int simple_spinner_dropdown_item = 2131951838;
			
			public const int site_list_layout = 2131951839;
			
			public const int site_to_tranfer_new_1 = 2131951840;
			
			public const int spinner_center_text = 2131951841;
			
			public const int tasksitelist = 2131951842;
			
			public const int updatedata = 2131951843;
			
			public const int warehouse_receiving_select_site = 2131951844;
			
			public const int abc_action_bar_title_item = 2131427328;
			
			public const int abc_action_bar_up_container = 2131427329;
			
			public const int abc_action_menu_item_layout = 2131427330;
			
			public const int abc_action_menu_layout = 2131427331;
			
			public const int abc_action_mode_bar = 2131427332;
			
			public const int abc_action_mode_close_item_material = 2131427333;
			
			public const int abc_activity_chooser_view = 2131427334;
			
			public const int abc_activity_chooser_view_list_item = 2131427335;
			
			public const int abc_alert_dialog_button_bar_material = 2131427336;
			
			public const int abc_alert_dialog_material = 2131427337;
			
			public const int abc_alert_dialog_title_material = 2131427338;
			
			public const int abc_cascading_menu_item_layout = 2131427339;
			
			public const int abc_dialog_title_material = 2131427340;
			
			public const int abc_expanded_menu_layout = 2131427341;
			
			public const int abc_list_menu_item_checkbox = 2131427342;
			
			public const int abc_list_menu_item_icon = 2131427343;
			
			public const int abc_list_menu_item_layout = 2131427344;
			
			public const int abc_list_menu_item_radio = 2131427345;
			
			public const int abc_popup_menu_header_item_layout = 2131427346;
			
			public const int abc_popup_menu_item_layout = 2131427347;
			
			public const int abc_screen_content_include = 2131427348;
			
			public const int abc_screen_simple = 2131427349;
			
			public const int abc_screen_simple_overlay_action_mode = 2131427350;
			
			public const int abc_screen_toolbar = 2131427351;
			
			public const int abc_search_dropdown_item_icons_2line = 2131427352;
			
			public const int abc_search_view = 2131427353;
			
			public const int abc_select_dialog_material = 2131427354;
			
			public const int abc_tooltip = 2131427355;
			
			public const int addEditItemLayout = 2131427356;
			
			public const int addPickingProductLayout = 2131427357;
			
			public const int black_bold_text = 2131427358;
			
			public const int browser_actions_context_menu_page = 2131427359;
			
			public const int browser_actions_context_menu_row = 2131427360;
			
			public const int checkBoxItemList = 2131427361;
			
			public const int checkInAreaCellLayout = 2131427362;
			
			public const int checkInAreaSubCellLayout = 2131427363;
			
			public const int checkInDetailCellEditLayout = 2131427364;
			
			public const int checkInDetailCellLayout = 2131427365;
			
			public const int checkInDetailsMixPalletLayout = 2131427366;
			
			public const int checkInSummaryMixPalletLayout = 2131427367;
			
			public const int checkInventoryLayout = 2131427368;
			
			public const int configurationlayout = 2131427369;
			
			public const int contactUsLayout = 2131427370;
			
			public const int createLabelLayout = 2131427371;
			
			public const int CycleCountAddProductLayout = 2131427372;
			
			public const int cycleCountBinAddLayout = 2131427373;
			
			public const int cycleCountBinCellLayout = 2131427374;
			
			public const int cycleCountBinLayout = 2131427375;
			
			public const int cycleCountBinSubCellLayout = 2131427376;
			
			public const int cycleCountCellLayout = 2131427377;
			
			public const int cycleCountLayout = 2131427378;
			
			public const int cycleCountOoSCelllayout = 2131427379;
			
			public const int cycleCountOutOfStockLayout = 2131427380;
			
			public const int cycleCountProductLayout = 2131427381;
			
			public const int cycleCountQtyDialog = 2131427382;
			
			public const int cycleCountSubCellLayout = 2131427383;
			
			public const int cycleCountSummaryCellLayout = 2131427384;
			
			public const int cycleCountSummaryLayout = 2131427385;
			
			public const int cycleCountSummarySubCellLayout = 2131427386;
			
			public const int design_bottom_navigation_item = 2131427387;
			
			public const int design_bottom_sheet_dialog = 2131427388;
			
			public const int design_layout_snackbar = 2131427389;
			
			public const int design_layout_snackbar_include = 2131427390;
			
			public const int design_layout_tab_icon = 2131427391;
			
			public const int design_layout_tab_text = 2131427392;
			
			public const int design_menu_item_action_area = 2131427393;
			
			public const int design_navigation_item = 2131427394;
			
			public const int design_navigation_item_header = 2131427395;
			
			public const int design_navigation_item_separator = 2131427396;
			
			public const int design_navigation_item_subheader = 2131427397;
			
			public const int design_navigation_menu = 2131427398;
			
			public const int design_navigation_menu_item = 2131427399;
			
			public const int design_text_input_password_icon = 2131427400;
			
			public const int fragmentListLayout = 2131427401;
			
			public const int generateLotLayout = 2131427402;
			
			public const int headerList = 2131427403;
			
			public const int itemPalletProducts = 2131427404;
			
			public const int itemReceiptHeadersLayout = 2131427405;
			
			public const int itemSelectorLayout = 2131427406;
			
			public const int itemsList = 2131427407;
			
			public const int loadingLayout = 2131427408;
			
			public const int logedUserLayout = 2131427409;
			
			public const int loginLayout = 2131427410;
			
			public const int lotEntryLayout = 2131427411;
			
			public const int mixPalletProdDetailCellLayout = 2131427412;
			
			public const int mixPalletProductsDetailLayout = 2131427413;
			
			public const int mtrl_layout_snackbar = 2131427414;
			
			public const int mtrl_layout_snackbar_include = 2131427415;
			
			public const int multItemReceiptReasonLayout = 2131427416;
			
			public const int newBinMaxQtyLayout = 2131427417;
			
			public const int NewCheckInDetailListLayout = 2131427418;
			
			public const int newCheckInDetailsLayout = 2131427419;
			
			public const int newCheckInLayout = 2131427420;
			
			public const int newCheckInLocationLayout = 2131427421;
			
			public const int newCheckInSitesCellLayout = 2131427422;
			
			public const int newCheckInSummaryHistoryLayout = 2131427423;
			
			public const int newCheckInSummarylayout = 2131427424;
			
			public const int newCheckInventoryCellLayout = 2131427425;
			
			public const int newCheckInventoryLayout = 2131427426;
			
			public const int newCheckInventoryLineLayout = 2131427427;
			
			public const int newConfigurationLayout = 2131427428;
			
			public const int newCreateLotLayout = 2131427429;
			
			public const int newCycleCountCellLayout = 2131427430;
			
			public const int newCycleCountDetailCellLayout = 2131427431;
			
			public const int newCycleCountDetailLayout = 2131427432;
			
			public const int newCycleCountFilterDialog = 2131427433;
			
			public const int newCycleCountLayout = 2131427434;
			
			public const int newCycleCountListItemLayout = 2131427435;
			
			public const int newCycleCountListLayout = 2131427436;
			
			public const int newCycleCountSubCellLayout = 2131427437;
			
			public const int newEditProductCellLayout = 2131427438;
			
			public const int newEditProductLayout = 2131427439;
			
			public const int newEditPrompLayout = 2131427440;
			
			public const int newFullMainLayout = 2131427441;
			
			public const int newFullProductsLayout = 2131427442;
			
			public const int newItemReceiptDetailsCellLayout = 2131427443;
			
			public const int newItemReceiptDetailsLayout = 2131427444;
			
			public const int newItemReceiptLayout = 2131427445;
			
			public const int newItemReceiptLineLayout = 2131427446;
			
			public const int newItemReceiptReasonCellLayout = 2131427447;
			
			public const int newItemReceiptReasonLayout = 2131427448;
			
			public const int newLogingLayout = 2131427449;
			
			public const int newMainMenuLayout = 2131427450;
			
			public const int newMultIrCellLayout = 2131427451;
			
			public const int newMultIrSubcellLayout = 2131427452;
			
			public const int newMultItemReceiptsLayout = 2131427453;
			
			public const int newOrderFilterDialog = 2131427454;
			
			public const int newOrderHeaderCellLayout = 2131427455;
			
			public const int newOrdersHeaderLayout = 2131427456;
			
			public const int newPoHeaderItemLayout = 2131427457;
			
			public const int newPoHeadersLayout = 2131427458;
			
			public const int newProductImageLayout = 2131427459;
			
			public const int newProductListCellLayout = 2131427460;
			
			public const int newProductsLayout = 2131427461;
			
			public const int newProductsMenuLayout = 2131427462;
			
			public const int newRouteReturnCellLayout = 2131427463;
			
			public const int newRouteReturnCellLayout2 = 2131427464;
			
			public const int newRouteReturnDetailsCellLayout = 2131427465;
			
			public const int newRouteReturnDetailsLayout = 2131427466;
			
			public const int newRouteReturnLayout = 2131427467;
			
			public const int newTransferLayout = 2131427468;
			
			public const int newTransferProductCellLayout = 2131427469;
			
			public const int newTransferProductInvCellLayout = 2131427470;
			
			public const int newTransferSummaryLayout = 2131427471;
			
			public const int newVendorsListLayout = 2131427472;
			
			public const int newWarehouseMainLayout = 2131427473;
			
			public const int notification_action = 2131427474;
			
			public const int notification_action_tombstone = 2131427475;
			
			public const int notification_media_action = 2131427476;
			
			public const int notification_media_cancel_action = 2131427477;
			
			public const int notification_template_big_media = 2131427478;
			
			public const int notification_template_big_media_custom = 2131427479;
			
			public const int notification_template_big_media_narrow = 2131427480;
			
			public const int notification_template_big_media_narrow_custom = 2131427481;
			
			public const int notification_template_custom_big = 2131427482;
			
			public const int notification_template_icon_group = 2131427483;
			
			public const int notification_template_lines_media = 2131427484;
			
			public const int notification_template_media = 2131427485;
			
			public const int notification_template_media_custom = 2131427486;
			
			public const int notification_template_part_chronometer = 2131427487;
			
			public const int notification_template_part_time = 2131427488;
			
			public const int orderInRouteCellLayout = 2131427489;
			
			public const int orderLocateTotesCellLayout = 2131427490;
			
			public const int orderlocateTotesLayout = 2131427491;
			
			public const int orderToteDialogLayout = 2131427492;
			
			public const int packageCancelCellLayout = 2131427493;
			
			public const int packageCancelLayout = 2131427494;
			
			public const int packageCellLayout = 2131427495;
			
			public const int packageFragmentLayout = 2131427496;
			
			public const int packagePickedItemCellLayout = 2131427497;
			
			public const int packagePickOrderCellLayout = 2131427498;
			
			public const int packageSplitLayout = 2131427499;
			
			public const int packCancelCellLayout = 2131427500;
			
			public const int packCancelLayout = 2131427501;
			
			public const int packModificationAddProductLayout = 2131427502;
			
			public const int packOrderCellLayout = 2131427503;
			
			public const int packOrderLayout = 2131427504;
			
			public const int packReturnCellLayout = 2131427505;
			
			public const int packReturnLayout = 2131427506;
			
			public const int packReturnSubCellLayout = 2131427507;
			
			public const int pagingLayout = 2131427508;
			
			public const int palletLayout = 2131427509;
			
			public const int palletSitesLayout = 2131427510;
			
			public const int picFixSubCellLayout = 2131427511;
			
			public const int pickConfirmationAdjustmentDialog = 2131427512;
			
			public const int pickConfirmationBinCellLayout = 2131427513;
			
			public const int pickConfirmationBinSubCellLayout = 2131427514;
			
			public const int pickConfirmationCellLayout1 = 2131427515;
			
			public const int pickConfirmationDialogLayout = 2131427516;
			
			public const int pickConfirmationProductCellLayout = 2131427517;
			
			public const int pickConfirmationProductLayout = 2131427518;
			
			public const int pickConfirmationsBinLayout = 2131427519;
			
			public const int pickConfirmationSubCellLayout = 2131427520;
			
			public const int pickFixCellLayout = 2131427521;
			
			public const int pickFixLayout = 2131427522;
			
			public const int pickHeaderLayout = 2131427523;
			
			public const int pickingConfirmationGroupLayout = 2131427524;
			
			public const int pickingConfirmationLayout = 2131427525;
			
			public const int pickingDiffCellLayout = 2131427526;
			
			public const int pickingUndoLayout = 2131427527;
			
			public const int pickPackCellLayout = 2131427528;
			
			public const int pickPackLayout = 2131427529;
			
			public const int pickUndoSubCellLayout = 2131427530;
			
			public const int poHeaderCellLayout = 2131427531;
			
			public const int poTypeLayout = 2131427532;
			
			public const int printLabelPopUp = 2131427533;
			
			public const int printLabelTypeLayout = 2131427534;
			
			public const int printLayout = 2131427535;
			
			public const int printLocationLabelLayout = 2131427536;
			
			public const int printLocationLabelSubCellLayout = 2131427537;
			
			public const int printLocLabelCellLayout = 2131427538;
			
			public const int productDetLayout = 2131427539;
			
			public const int radiobuttonItemList = 2131427540;
			
			public const int receiveItemLayout = 2131427541;
			
			public const int receivingCheckInMultLayout = 2131427542;
			
			public const int receivingUndoCellLayout = 2131427543;
			
			public const int receivingUndoLayout = 2131427544;
			
			public const int receivingUndoSubCellLayout = 2131427545;
			
			public const int recevingCheckInLayout = 2131427546;
			
			public const int resetPasswordStep1Layout = 2131427547;
			
			public const int resetPasswordStep2Layout = 2131427548;
			
			public const int resetPasswordStep3Layout = 2131427549;
			
			public const int returnByCellLayout = 2131427550;
			
			public const int returnByLayout = 2131427551;
			
			public const int returnByOrderDetailDialogLayout = 2131427552;
			
			public const int ReturnByOrderFilterLayout = 2131427553;
			
			public const int returnLayout = 2131427554;
			
			public const int returnTypeLayout = 2131427555;
			
			public const int routeReturnByOrderDetailCellLayout = 2131427556;
			
			public const int routeReturnByOrderDetailLayout = 2131427557;
			
			public const int scannerConfStep1 = 2131427558;
			
			public const int scannerConfStep2 = 2131427559;
			
			public const int scannerConfStep3 = 2131427560;
			
			public const int scannerConfStep4 = 2131427561;
			
			public const int select_dialog_item_material = 2131427562;
			
			public const int select_dialog_multichoice_material = 2131427563;
			
			public const int select_dialog_singlechoice_material = 2131427564;
			
			public const int selectPrinterLayout = 2131427565;
			
			public const int selectScanerLayout = 2131427566;
			
			public const int selectSitesLayout = 2131427567;
			
			public const int sendEmailLayout = 2131427568;
			
			public const int setupPrinterLayout = 2131427569;
			
			public const int shipClientCellLayout = 2131427570;
			
			public const int shipEditCellLayout = 2131427571;
			
			public const int shipEditLayout = 2131427572;
			
			public const int shipEditProductLayout = 2131427573;
			
			public const int shipFilterLayout = 2131427574;
			
			public const int shipLayout = 2131427575;
			
			public const int shipmentCellLayout = 2131427576;
			
			public const int shipmentListLayout = 2131427577;
			
			public const int shipmentStatusCellLayout = 2131427578;
			
			public const int shipOrderCellLayout = 2131427579;
			
			public const int shipOrderHeaderCellLayout = 2131427580;
			
			public const int shipOrderLayout = 2131427581;
			
			public const int shipPackageCellLayout = 2131427582;
			
			public const int simpleListLayout = 2131427583;
			
			public const int transferOrder = 2131951905;
			
			public const int startCycleCountLayout = 2131427584;
			
			public const int startRouteRetByOrdLayout = 2131427585;
			
			public const int startRRSessionCellLayout = 2131427586;
			
			public const int support_simple_spinner_dropdown_item = 2131427587;
			
			public const int swapConfirmationCellLayout = 2131427588;
			
			public const int swapFrameCellLayout = 2131427589;
			
			public const int swapLayout = 2131427590;
			
			public const int swapSummaryLayout = 2131427591;
			
			public const int switchWarehouseLayout = 2131427592;
			
			public const int tabLayout = 2131427593;
			
			public const int taskCellLayout = 2131427594;
			
			public const int tasksListLayout = 2131427595;
			
			public const int testLayout = 2131427596;
			
			public const int totalPalletsDialogLayout = 2131427597;
			
			public const int transferOrderHeaderCellLayout = 2131427598;
			
			public const int transferOrderHeaderLayout = 2131427599;
			
			public const int transferOrdersCellLayout = 2131427600;
			
			public const int transferOrderSubCellLayout = 2131427601;
			
			public const int updateDataLayout = 2131427602;
			
			public const int vendorListCellLayout = 2131427603;
			
			public const int waitingForScanLayout = 2131427604;
			
			public const int zebraScannerStep1Layout = 2131427605;
			
			public const int zebraScannerStep2Layout = 2131427606;
			
			public const int zebraScannerStep3Layout = 2131427607;
			
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Menu {
			
			public const int NewItemReceiptMenu = 2132213760;
			
			public const int NewItemReceiptPalletMenu = 2132213761;
			
			public const int PickMenu = 2132213762;
			
			public const int fragment_options = 2132213763;
			
			public const int configurationmenu = 2131492864;
			
			public const int laceupactmenu = 2131492865;
			
			public const int loginmenu = 2131492866;
			
			public const int navigation = 2131492867;
			
			public const int newItemReceiptMenu = 2131492868;
			
			public const int newItemReceiptPalletMenu = 2131492869;
			
			public const int newPickerMenu = 2131492870;
			
			public const int newPickItemMenu = 2131492871;
			
			public const int newProductsMenu = 2131492872;
			
			public const int packModMenu = 2131492873;
			
			static Menu() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public class Mipmap {
			
			public const int warehouseIcon = 2131558400;
			
			public const int warehouseProIcon = 2131558401;
			
			public const int warehouseWmsIcon = 2131558402;
			
			static Mipmap() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
	}
}
#pragma warning restore 1591

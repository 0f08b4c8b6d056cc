#pragma warning disable 1591

namespace BelnoLix {
	public partial class Resource {
		
		public class String {
			public const int AreYouSure = 2132017152;
			
			public const int Attention = 2132017153;
			
			public const int Cancel = 2132017154;
			
			public const int Cancel_ = 2132017155;
			
			public const int CommentString = 2132017156;
			
			public const int Date = 2132017157;
			
			public const int DialogBarcodeTitle = 2132017158;
			
			public const int Error = 2132017159;
			
			public const int FailedPrint = 2132017160;
			
			public const int GenericError = 2132017161;
			
			public const int Info = 2132017162;
			
			public const int No = 2132017163;
			
			public const int NumberColon = 2132017164;
			
			public const int Ok = 2132017165;
			
			public const int Ok_ = 2132017166;
			
			public const int PleaseWait = 2132017167;
			
			public const int ScannedItem = 2132017168;
			
			public const int Warning = 2132017169;
			
			public const int addcomment = 2132017170;
			
			public const int anErrorHappenedWhilePrintingTheLabels = 2132017171;
			
			public const int atention = 2132017172;
			
			public const int attention = 2132017173;
			
			public const int attentionKeyWord = 2132017174;
			
			public const int bin = 2132017175;
			
			public const int ble_error = 2132017176;
			
			public const int btn_cancel = 2132017177;
			
			public const int cannotConnect = 2132017178;
			
			public const int cannot_connect = 2132017179;
			
			public const int cantSendEmail = 2132017180;
			
			public const int cantupdate = 2132017181;
			
			public const int choose = 2132017182;
			
			public const int choose_uom = 2132017183;
			
			public const int close = 2132017184;
			
			public const int confirm = 2132017185;
			
			public const int confirmation = 2132017186;
			
			public const int congrats = 2132017187;
			
			public const int connectingNow = 2132017188;
			
			public const int connection_problem = 2132017189;
			
			public const int created_on = 2132017190;
			
			public const int downloadrejected = 2132017191;
			
			public const int empty = 2132017192;
			
			public const int emptydatatitle = 2132017193;
			
			public const int enterComment = 2132017194;
			
			public const int enterNameAndCompany = 2132017195;
			
			public const int error010 = 2132017196;
			
			public const int errorPrintingTag = 2132017197;
			
			public const int error_label_print = 2132017198;
			
			public const int error_printing_label = 2132017199;
			
			public const int error_priting = 2132017200;
			
			public const int error_title = 2132017201;
			
			public const int errormessage = 2132017202;
			
			public const int errorprinting = 2132017203;
			
			public const int generalerrortitle = 2132017204;
			
			public const int generic_cancel = 2132017205;
			
			public const int generic_error = 2132017206;
			
			public const int generic_ok = 2132017207;
			
			public const int generic_yes = 2132017208;
			
			public const int i_done = 2132017209;
			
			public const int i_working = 2132017210;
			
			public const int infoKeyWord = 2132017211;
			
			public const int infomessage = 2132017212;
			
			public const int information = 2132017213;
			
			public const int invalidCredentials = 2132017214;
			
			public const int invalid_scanner_data = 2132017215;
			
			public const int invalidquantity = 2132017216;
			
			public const int invoice_print_error = 2132017217;
			
			public const int isnotlistedinapricelist = 2132017218;
			
			public const int itemname = 2132017219;
			
			public const int itempod = 2132017220;
			
			public const int lastChance = 2132017221;
			
			public const int loading = 2132017222;
			
			public const int logging_in = 2132017223;
			
			public const int loggingin = 2132017224;
			
			public const int login_failed = 2132017225;
			
			public const int login_failed_msg2 = 2132017226;
			
			public const int logout = 2132017227;
			
			public const int logoutquestion = 2132017228;
			
			public const int message = 2132017229;
			
			public const int message_print_labels_error = 2132017230;
			
			public const int message_title = 2132017231;
			
			public const int msgMessageTitle = 2132017232;
			
			public const int msgResultTitle = 2132017233;
			
			public const int noKeyWord = 2132017234;
			
			public const int notification = 2132017235;
			
			public const int ok = 2132017236;
			
			public const int okay = 2132017237;
			
			public const int please_wait = 2132017238;
			
			public const int pleasewait = 2132017239;
			
			public const int pleasewaitsaving = 2132017240;
			
			public const int pleasewaittitle = 2132017241;
			
			public const int print_error = 2132017242;
			
			public const int print_label_error = 2132017243;
			
			public const int printer_error = 2132017244;
			
			public const int printers = 2132017245;
			
			public const int printing_msg = 2132017246;
			
			public const int printingfailed = 2132017247;
			
			public const int reset_password = 2132017248;
			
			public const int saving = 2132017249;
			
			public const int scanned_promt_title = 2132017250;
			
			public const int scannerConfSuccess = 2132017251;
			
			public const int scannerNotConfigured = 2132017252;
			
			public const int select_item_of_list = 2132017253;
			
			public const int select_option = 2132017254;
			
			public const int select_printer = 2132017255;
			
			public const int selectuom = 2132017256;
			
			public const int sendData = 2132017257;
			
			public const int sending = 2132017258;
			
			public const int sent = 2132017259;
			
			public const int success_op = 2132017260;
			
			public const int sure_title = 2132017261;
			
			public const int sync_error = 2132017262;
			
			public const int thereWasError = 2132017263;
			
			public const int titlesbrareno = 2132017264;
			
			public const int updating_data = 2132017265;
			
			public const int uploadttingtitle = 2132017266;
			
			public const int username_password_wrong = 2132017267;
			
			public const int wait = 2132017268;
			
			public const int wait_authentication = 2132017269;
			
			public const int warehouseScanner = 2132017270;
			
			public const int warehouse_pack = 2132017271;
			
			public const int warehouse_shipping = 2132017272;
			
			public const int yesKeyWord = 2132017273;
			
			public const int youHaveMoreThanUnitMeasure = 2132017274;
			
			
			public const int ApplicationName = 2131623936;
			
			public const int Count = 2131623937;
			
			public const int Hello = 2131623938;
			
			public const int TotalData = 2131623939;
			
			public const int UoMData = 2131623940;
			
			public const int UpcData = 2131623941;
			
			public const int abc_action_bar_home_description = 2131623942;
			
			public const int abc_action_bar_up_description = 2131623943;
			
			public const int abc_action_menu_overflow_description = 2131623944;
			
			public const int abc_action_mode_done = 2131623945;
			
			public const int abc_activity_chooser_view_see_all = 2131623946;
			
			public const int abc_activitychooserview_choose_application = 2131623947;
			
			public const int abc_capital_off = 2131623948;
			
			public const int abc_capital_on = 2131623949;
			
			public const int abc_font_family_body_1_material = 2131623950;
			
			public const int abc_font_family_body_2_material = 2131623951;
			
			public const int abc_font_family_button_material = 2131623952;
			
			public const int abc_font_family_caption_material = 2131623953;
			
			public const int abc_font_family_display_1_material = 2131623954;
			
			public const int abc_font_family_display_2_material = 2131623955;
			
			public const int abc_font_family_display_3_material = 2131623956;
			
			public const int abc_font_family_display_4_material = 2131623957;
			
			public const int abc_font_family_headline_material = 2131623958;
			
			public const int abc_font_family_menu_material = 2131623959;
			
			public const int abc_font_family_subhead_material = 2131623960;
			
			public const int abc_font_family_title_material = 2131623961;
			
			public const int abc_menu_alt_shortcut_label = 2131623962;
			
			public const int abc_menu_ctrl_shortcut_label = 2131623963;
			
			public const int abc_menu_delete_shortcut_label = 2131623964;
			
			public const int abc_menu_enter_shortcut_label = 2131623965;
			
			public const int abc_menu_function_shortcut_label = 2131623966;
			
			public const int abc_menu_meta_shortcut_label = 2131623967;
			
			public const int abc_menu_shift_shortcut_label = 2131623968;
			
			public const int abc_menu_space_shortcut_label = 2131623969;
			
			public const int abc_menu_sym_shortcut_label = 2131623970;
			
			public const int abc_prepend_shortcut_label = 2131623971;
			
			public const int abc_search_hint = 2131623972;
			
			public const int abc_searchview_description_clear = 2131623973;
			
			public const int abc_searchview_description_query = 2131623974;
			
			public const int abc_searchview_description_search = 2131623975;
			
			public const int abc_searchview_description_submit = 2131623976;
			
			public const int abc_searchview_description_voice = 2131623977;
			
			public const int abc_shareactionprovider_share_with = 2131623978;
			
			public const int abc_shareactionprovider_share_with_application = 2131623979;
			
			public const int abc_toolbar_collapse_description = 2131623980;
			
			public const int aboutApp = 2131623981;
			
			public const int accept = 2131623982;
			
			public const int action_settings = 2131623983;
			
			public const int add = 2131623984;
			
			public const int addBin = 2131623985;
			
			public const int addComment = 2131623986;
			
			public const int addExtraQty = 2131623987;
			
			public const int addInvComm = 2131623988;
			
			public const int addItem = 2131623989;
			
			public const int addItems = 2131623990;
			
			public const int addLot = 2131623991;
			
			public const int addNewItem = 2131623992;
			
			public const int addNewLot = 2131623993;
			
			public const int addPO = 2131623994;
			
			public const int addPoDetail = 2131623995;
			
			public const int addQty = 2131623996;
			
			public const int addToOrder = 2131623997;
			
			public const int addWeight = 2131623998;
			
			public const int advanced = 2131623999;
			
			public const int alert = 2131624000;
			
			public const int all = 2131624001;
			
			public const int app_name = 2131624002;
			
			public const int app_version = 2131624003;
			
			public const int appbar_scrolling_view_behavior = 2131624004;
			
			public const int authorizationError = 2131624005;
			
			public const int averageWeightData = 2131624006;
			
			public const int backStep4 = 2131624007;
			
			public const int baseUoMData = 2131624008;
			
			public const int binData = 2131624009;
			
			public const int binFromData = 2131624010;
			
			public const int binToData = 2131624011;
			
			public const int bluetoothAddData = 2131624012;
			
			public const int bottom_sheet_behavior = 2131624013;
			
			public const int briefDescription = 2131624014;
			
			public const int byCategory = 2131624015;
			
			public const int byLoc = 2131624016;
			
			public const int byName = 2131624017;
			
			public const int byProductCode = 2131624018;
			
			public const int byQuantity = 2131624019;
			
			public const int bySiteAndBin = 2131624020;
			
			public const int byUpc = 2131624021;
			
			public const int calculator = 2131624022;
			
			public const int cancel = 2131624023;
			
			public const int categories = 2131624024;
			
			public const int categoryData = 2131624025;
			
			public const int categoryLabel = 2131624026;
			
			public const int cats = 2131624027;
			
			public const int changesSended = 2131624028;
			
			public const int character_counter_content_description = 2131624029;
			
			public const int character_counter_pattern = 2131624030;
			
			public const int checkInternetCon = 2131624031;
			
			public const int checkOrders = 2131624032;
			
			public const int checkOrdersLabel = 2131624033;
			
			public const int checkingAccount = 2131624034;
			
			public const int chooseOneSite = 2131624035;
			
			public const int cleanDataWarning = 2131624036;
			
			public const int clearData = 2131624037;
			
			public const int clearLogo = 2131624038;
			
			public const int clockOut = 2131624039;
			
			public const int clockOutFirst = 2131624040;
			
			public const int clockOutNotContinue = 2131624041;
			
			public const int clockingOut = 2131624042;
			
			public const int closeApp = 2131624043;
			
			public const int codeData = 2131624044;
			
			public const int comment = 2131624045;
			
			public const int commentData = 2131624046;
			
			public const int commentIsRequired = 2131624047;
			
			public const int compNameNec = 2131624048;
			
			public const int configuration = 2131624049;
			
			public const int configuringPrinter = 2131624050;
			
			public const int connectScannerLabel = 2131624051;
			
			public const int connectionError = 2131624052;
			
			public const int contactSupport = 2131624053;
			
			public const int contactUs = 2131624054;
			
			public const int contactUsText = 2131624055;
			
			public const int convertUoM = 2131624056;
			
			public const int copiesData = 2131624057;
			
			public const int costData = 2131624058;
			
			public const int countedQtyData = 2131624059;
			
			public const int createInvDet = 2131624060;
			
			public const int createItemDet = 2131624061;
			
			public const int createOrderDetail = 2131624062;
			
			public const int createPO = 2131624063;
			
			public const int createPODetail = 2131624064;
			
			public const int createTransDet = 2131624065;
			
			public const int createTransfer = 2131624066;
			
			public const int createdDate = 2131624067;
			
			public const int createdDateData = 2131624068;
			
			public const int createdPO = 2131624069;
			
			public const int cycleCount = 2131624070;
			
			public const int cycleCountInventory = 2131624071;
			
			public const int cycleCountItemDet = 2131624072;
			
			public const int cycleCountSaved = 2131624073;
			
			public const int date = 2131624074;
			
			public const int dateData = 2131624075;
			
			public const int debugDataSent = 2131624076;
			
			public const int defaultUoMData = 2131624077;
			
			public const int delLabel = 2131624078;
			
			public const int delete = 2131624079;
			
			public const int deleteDoc = 2131624080;
			
			public const int deleteMenu = 2131624081;
			
			public const int details = 2131624082;
			
			public const int device = 2131624083;
			
			public const int deviceId = 2131624084;
			
			public const int diffData = 2131624085;
			
			public const int discard = 2131624086;
			
			public const int done = 2131624087;
			
			public const int doneCreatingTransfer = 2131624088;
			
			public const int doneWithItemRec = 2131624089;
			
			public const int downloadData = 2131624090;
			
			public const int downloadImgs = 2131624091;
			
			public const int downloadSucc = 2131624092;
			
			public const int downloaded = 2131624093;
			
			public const int downloadingData = 2131624094;
			
			public const int downloadingEmployeeList = 2131624095;
			
			public const int downloadingOrders = 2131624096;
			
			public const int downloadingPO = 2131624097;
			
			public const int downloadingSites = 2131624098;
			
			public const int edit = 2131624099;
			
			public const int editComment = 2131624100;
			
			public const int editLot = 2131624101;
			
			public const int editedItemList = 2131624102;
			
			public const int editedItemRec = 2131624103;
			
			public const int editedItems = 2131624104;
			
			public const int editedPO = 2131624105;
			
			public const int editedTransfer = 2131624106;
			
			public const int emailSupport = 2131624107;
			
			public const int employee = 2131624108;
			
			public const int emptyFields = 2131624109;
			
			public const int emptyInv = 2131624110;
			
			public const int emptyList = 2131624111;
			
			public const int emptyLot = 2131624112;
			
			public const int enterAuthCode = 2131624113;
			
			public const int enterClientName = 2131624114;
			
			public const int enterProdName = 2131624115;
			
			public const int enterSiteName = 2131624116;
			
			public const int enterVendorName = 2131624117;
			
			public const int error = 2131624118;
			
			public const int errorConfigPrinter = 2131624119;
			
			public const int errorConnection = 2131624120;
			
			public const int errorDownThePo = 2131624121;
			
			public const int errorDownlFullOrder = 2131624122;
			
			public const int errorDownloadData = 2131624123;
			
			public const int errorDownloadOrders = 2131624124;
			
			public const int errorDownloadPOs = 2131624125;
			
			public const int errorDownloadingSites = 2131624126;
			
			public const int errorInitialize = 2131624127;
			
			public const int errorLoadingItemReceipt = 2131624128;
			
			public const int errorLoadingTrans = 2131624129;
			
			public const int errorLockingOrder = 2131624130;
			
			public const int errorLoggin = 2131624131;
			
			public const int errorLogginDetails = 2131624132;
			
			public const int errorOccured = 2131624133;
			
			public const int errorOpeningCon = 2131624134;
			
			public const int errorPickProduct = 2131624135;
			
			public const int errorPickProductMaxQtyAllowed = 2131624136;
			
			public const int errorPickedAlready = 2131624137;
			
			public const int errorPickingAddExtra = 2131624138;
			
			public const int errorPurchaseProduct = 2131624139;
			
			public const int errorResetLockList = 2131624140;
			
			public const int errorSendingEmail = 2131624141;
			
			public const int errorSendingLog = 2131624142;
			
			public const int errorSendingdebugData = 2131624143;
			
			public const int errorUpdEmplList = 2131624144;
			
			public const int existLot = 2131624145;
			
			public const int existSKU = 2131624146;
			
			public const int existUPC = 2131624147;
			
			public const int exitOrder = 2131624148;
			
			public const int exitingOrder = 2131624149;
			
			public const int fab_transformation_scrim_behavior = 2131624150;
			
			public const int fab_transformation_sheet_behavior = 2131624151;
			
			public const int fileBrowser = 2131624152;
			
			public const int fillReqFields = 2131624153;
			
			public const int filter = 2131624154;
			
			public const int finalize = 2131624155;
			
			public const int finalizing = 2131624156;
			
			public const int finalizingWarning = 2131624157;
			
			public const int findBluetoothAddr = 2131624158;
			
			public const int finish = 2131624159;
			
			public const int finishPoD = 2131624160;
			
			public const int forgetPrinter = 2131624161;
			
			public const int fromData = 2131624162;
			
			public const int fromToDifferent = 2131624163;
			
			public const int generalInformation = 2131624164;
			
			public const int generate = 2131624165;
			
			public const int getOrders = 2131624166;
			
			public const int hide_bottom_view_on_scroll_behavior = 2131624167;
			
			public const int historyData = 2131624168;
			
			public const int importData = 2131624169;
			
			public const int info = 2131624170;
			
			public const int internetServer = 2131624171;
			
			public const int internetServerData = 2131624172;
			
			public const int invCountAll = 2131624173;
			
			public const int invalidAuthCode = 2131624174;
			
			public const int invalidFormat = 2131624175;
			
			public const int invalidQty = 2131624176;
			
			public const int inventorySentSucc = 2131624177;
			
			public const int inventorySite = 2131624178;
			
			public const int inventorySiteData = 2131624179;
			
			public const int itemCommentData = 2131624180;
			
			public const int itemDetLoseAll = 2131624181;
			
			public const int itemReceipt = 2131624182;
			
			public const int itemReceipts = 2131624183;
			
			public const int itemsReceiptDetails = 2131624184;
			
			public const int keepLoggedIn = 2131624185;
			
			public const int label = 2131624186;
			
			public const int elmetroSupportData = 2131624187;
			
			public const int lanServer = 2131624188;
			
			public const int lanServerData = 2131624189;
			
			public const int lastQtyData = 2131624190;
			
			public const int lastRecQtyData = 2131624191;
			
			public const int lineExists = 2131624192;
			
			public const int load = 2131624193;
			
			public const int loadEmployees = 2131624194;
			
			public const int loadingCycleCounts = 2131624195;
			
			public const int loadingProductSessions = 2131624196;
			
			public const int loadingTransfers = 2131624197;
			
			public const int location = 2131624198;
			
			public const int locationData = 2131624199;
			
			public const int logOut = 2131624200;
			
			public const int logSent = 2131624201;
			
			public const int loginLabel = 2131624202;
			
			public const int lot = 2131624203;
			
			public const int lotAlert = 2131624204;
			
			public const int lotAlertScanning = 2131624205;
			
			public const int lotData = 2131624206;
			
			public const int lotInventory = 2131624207;
			
			public const int lotsMandatory = 2131624208;
			
			public const int lotsNotAssg = 2131624209;
			
			public const int menu = 2131624210;
			
			public const int mergeLines = 2131624211;
			
			public const int mergeLinesPU = 2131624212;
			
			public const int mismatchingLines = 2131624213;
			
			public const int missing = 2131624214;
			
			public const int missingFields = 2131624215;
			
			public const int mtrl_chip_close_icon_content_description = 2131624216;
			
			public const int mustScanToIncQty = 2131624217;
			
			public const int mustSelectASite = 2131624218;
			
			public const int mustSelectBin = 2131624219;
			
			public const int mustSelectBinFromTo = 2131624220;
			
			public const int mustSelectSiteAndBin = 2131624221;
			
			public const int mustSendItemReceiptBeforeExit = 2131624222;
			
			public const int nameNec = 2131624223;
			
			public const int needApprovalToFinalize = 2131624224;
			
			public const int needWeightInAllCases = 2131624225;
			
			public const int network = 2131624226;
			
			public const int networkSettings = 2131624227;
			
			public const int newItemRec = 2131624228;
			
			public const int newPurchaseOrder = 2131624229;
			
			public const int newQtyData = 2131624230;
			
			public const int newTransfer = 2131624231;
			
			public const int newUpdate = 2131624232;
			
			public const int next = 2131624233;
			
			public const int no = 2131624234;
			
			public const int noChanges = 2131624235;
			
			public const int noExistSites = 2131624236;
			
			public const int noPoRec = 2131624237;
			
			public const int noSite = 2131624238;
			
			public const int noSiteCycleCount = 2131624239;
			
			public const int noSocketConnected = 2131624240;
			
			public const int none = 2131624241;
			
			public const int notInventory = 2131624242;
			
			public const int ohData = 2131624243;
			
			public const int onHandData = 2131624244;
			
			public const int oneFailPrint = 2131624245;
			
			public const int onlyOneLineChecked = 2131624246;
			
			public const int order = 2131624247;
			
			public const int orderByCat = 2131624248;
			
			public const int orderByCustomer = 2131624249;
			
			public const int orderByDriver = 2131624250;
			
			public const int orderByInvoiceNum = 2131624251;
			
			public const int orderByLoc = 2131624252;
			
			public const int orderByName = 2131624253;
			
			public const int orderByShipDate = 2131624254;
			
			public const int orderBySiteAndBin = 2131624255;
			
			public const int orderByUPC = 2131624256;
			
			public const int orderByWeight = 2131624257;
			
			public const int orderDetails = 2131624258;
			
			public const int orderNotFound = 2131624259;
			
			public const int orderNotReadyToBePicked = 2131624260;
			
			public const int orderNumber = 2131624261;
			
			public const int orderNumberData = 2131624262;
			
			public const int orderReceived = 2131624263;
			
			public const int orderSentSucc = 2131624264;
			
			public const int orderTotal = 2131624265;
			
			public const int orderTotalData = 2131624266;
			
			public const int orderedWeightData = 2131624267;
			
			public const int originalQtyData = 2131624268;
			
			public const int packingSlipFirst = 2131624269;
			
			public const int palletActivity = 2131624270;
			
			public const int password = 2131624271;
			
			public const int password_toggle_content_description = 2131624272;
			
			public const int path_password_eye = 2131624273;
			
			public const int path_password_eye_mask_strike_through = 2131624274;
			
			public const int path_password_eye_mask_visible = 2131624275;
			
			public const int path_password_strike_through = 2131624276;
			
			public const int phoneToReachYou = 2131624277;
			
			public const int pickOrderItemDet = 2131624278;
			
			public const int pickOrderLotAllowedQty = 2131624279;
			
			public const int pickOrders = 2131624280;
			
			public const int pickedQtyData = 2131624281;
			
			public const int pickerCommentData = 2131624282;
			
			public const int pickupOrder = 2131624283;
			
			public const int pleaseWait = 2131624284;
			
			public const int poDetailsLabel = 2131624285;
			
			public const int poItemDet = 2131624286;
			
			public const int poNotFound = 2131624287;
			
			public const int poNumData = 2131624288;
			
			public const int poNumber = 2131624289;
			
			public const int poNumberData = 2131624290;
			
			public const int poSentSucc = 2131624291;
			
			public const int po_s = 2131624292;
			
			public const int port = 2131624293;
			
			public const int portData = 2131624294;
			
			public const int print = 2131624295;
			
			public const int printLabel = 2131624296;
			
			public const int printLabelCont = 2131624297;
			
			public const int printLabelQty = 2131624298;
			
			public const int printTransfer = 2131624299;
			
			public const int printerNotFound = 2131624300;
			
			public const int printerOptions = 2131624301;
			
			public const int printing = 2131624302;
			
			public const int printingDoc = 2131624303;
			
			public const int probRetFolders = 2131624304;
			
			public const int prod = 2131624305;
			
			public const int prodDetails = 2131624306;
			
			public const int prodNotCycleCount = 2131624307;
			
			public const int prodNotFound = 2131624308;
			
			public const int prodNotFoundOrder = 2131624309;
			
			public const int prodNotFoundOrderAddIt = 2131624310;
			
			public const int prodNotFoundPO = 2131624311;
			
			public const int prodNotFoundTransfer = 2131624312;
			
			public const int prodNotSite = 2131624313;
			
			public const int productDetails = 2131624314;
			
			public const int productInventory = 2131624315;
			
			public const int products = 2131624316;
			
			public const int qty = 2131624317;
			
			public const int qtyData = 2131624318;
			
			public const int qtyGreaterZero = 2131624319;
			
			public const int qtyNotZero = 2131624320;
			
			public const int qtyOrderedData = 2131624321;
			
			public const int ready = 2131624322;
			
			public const int recQtyData = 2131624323;
			
			public const int receivePO = 2131624324;
			
			public const int receivedQtyData = 2131624325;
			
			public const int receivedWeightData = 2131624326;
			
			public const int refNumber = 2131624327;
			
			public const int removePoDetail = 2131624328;
			
			public const int removeTransDet = 2131624329;
			
			public const int replenishTruck = 2131624330;
			
			public const int replenishTruckAct = 2131624331;
			
			public const int reportLabel = 2131624332;
			
			public const int reset = 2131624333;
			
			public const int resetInv = 2131624334;
			
			public const int resetInventory = 2131624335;
			
			public const int resetLockOrders = 2131624336;
			
			public const int resetLockedOrders = 2131624337;
			
			public const int resetOrders = 2131624338;
			
			public const int restoreData = 2131624339;
			
			public const int retailPriceData = 2131624340;
			
			public const int returnByJob = 2131624341;
			
			public const int review = 2131624342;
			
			public const int routeData = 2131624343;
			
			public const int salesmanConfiguration = 2131624344;
			
			public const int salesmanId = 2131624345;
			
			public const int salesmanIdData = 2131624346;
			
			public const int salesmanName = 2131624347;
			
			public const int save = 2131624348;
			
			public const int saveChanges = 2131624349;
			
			public const int scanBeforeEditing = 2131624350;
			
			public const int scanning = 2131624351;
			
			public const int search = 2131624352;
			
			public const int search_menu_title = 2131624353;
			
			public const int selCat = 2131624354;
			
			public const int selPO = 2131624355;
			
			public const int selProd = 2131624356;
			
			public const int selSortCriteria = 2131624357;
			
			public const int selVendors = 2131624358;
			
			public const int selectBin = 2131624359;
			
			public const int selectCopies = 2131624360;
			
			public const int selectCustomer = 2131624361;
			
			public const int selectInvSite = 2131624362;
			
			public const int selectLogo = 2131624363;
			
			public const int selectLot = 2131624364;
			
			public const int selectOption = 2131624365;
			
			public const int selectPackingLocation = 2131624366;
			
			public const int selectPrinter = 2131624367;
			
			public const int selectShippingLocation = 2131624368;
			
			public const int selectSite = 2131624369;
			
			public const int selectSiteFirst = 2131624370;
			
			public const int selectUoM = 2131624371;
			
			public const int selectVendor = 2131624372;
			
			public const int selectedFile = 2131624373;
			
			public const int send = 2131624374;
			
			public const int sendChanges = 2131624375;
			
			public const int sendDebug = 2131624376;
			
			public const int sendEmptyInv = 2131624377;
			
			public const int sendInventory = 2131624378;
			
			public const int sendLog = 2131624379;
			
			public const int sendLogFile = 2131624380;
			
			public const int sendOrder = 2131624381;
			
			public const int sendOrderFirst = 2131624382;
			
			public const int sendPO = 2131624383;
			
			public const int sendingDoc = 2131624384;
			
			public const int setInvComm = 2131624385;
			
			public const int settings = 2131624386;
			
			public const int setupPrinter = 2131624387;
			
			public const int setupProd = 2131624388;
			
			public const int setupScannerStep1 = 2131624389;
			
			public const int setupScannerStep2 = 2131624390;
			
			public const int setupScannerStep3 = 2131624391;
			
			public const int setupScannerStep4 = 2131624392;
			
			public const int setupUpc = 2131624393;
			
			public const int shipDate = 2131624394;
			
			public const int shipDateData = 2131624395;
			
			public const int signIn = 2131624396;
			
			public const int siteData = 2131624397;
			
			public const int siteNotFound = 2131624398;
			
			public const int sku = 2131624399;
			
			public const int skuWithColon = 2131624400;
			
			public const int socket4ErrorAddress = 2131624401;
			
			public const int socketConnected = 2131624402;
			
			public const int soldByWeight = 2131624403;
			
			public const int sort = 2131624404;
			
			public const int sortByProductCode = 2131624405;
			
			public const int status_bar_notification_info_overflow = 2131624406;
			
			public const int step1Label = 2131624407;
			
			public const int step1Note = 2131624408;
			
			public const int step2Label = 2131624409;
			
			public const int step2a = 2131624410;
			
			public const int step2b = 2131624411;
			
			public const int step2c = 2131624412;
			
			public const int step3Label = 2131624413;
			
			public const int step4Label = 2131624414;
			
			public const int step4Note = 2131624415;
			
			public const int sucConfigPrinter = 2131624416;
			
			public const int success = 2131624417;
			
			public const int successOrderReceived = 2131624418;
			
			public const int sureDelLogo = 2131624419;
			
			public const int sureDeleteItems = 2131624420;
			
			public const int sureResetPO = 2131624421;
			
			public const int sureResetPicker = 2131624422;
			
			public const int sureResetTrans = 2131624423;
			
			public const int test = 2131624424;
			
			public const int testingLabel = 2131624425;
			
			public const int thereIsNoVendor = 2131624426;
			
			public const int toData = 2131624427;
			
			public const int totalAmountData = 2131624428;
			
			public const int totalQtyPicked = 2131624429;
			
			public const int totalQtyRepl = 2131624430;
			
			public const int transDet = 2131624431;
			
			public const int transfer = 2131624432;
			
			public const int transferNotFound = 2131624433;
			
			public const int transferOrder = 2131624434;
			
			public const int transferOrderDetails = 2131624435;
			
			public const int transferSentSucc = 2131624436;
			
			public const int transferedQtyData = 2131624437;
			
			public const int undo = 2131624438;
			
			public const int upc = 2131624439;
			
			public const int upcCheckDigit = 2131624440;
			
			public const int upcNotAssigned = 2131624441;
			
			public const int updateAvailable = 2131624442;
			
			public const int updateData = 2131624443;
			
			public const int updateDataMenu = 2131624444;
			
			public const int updateSettings = 2131624445;
			
			public const int upgrade = 2131624446;
			
			public const int useOneLine = 2131624447;
			
			public const int username = 2131624448;
			
			public const int vendor = 2131624449;
			
			public const int vendorList = 2131624450;
			
			public const int vendorNameData = 2131624451;
			
			public const int vendorNotFound = 2131624452;
			
			public const int version = 2131624453;
			
			public const int warning = 2131624454;
			
			public const int weight = 2131624455;
			
			public const int weightData = 2131624456;
			
			public const int willReqAuthor = 2131624457;
			
			public const int yes = 2131624458;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}

#pragma warning restore 1591

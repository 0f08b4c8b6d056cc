#pragma warning disable 1591

namespace BelnoLix {
	
	
	/// <summary>
	///  Class containing all compile-time constant identifiers
	/// </summary>
	public partial class Resource {
		public partial class Id {
			public const int LoadText = 2131886080;
			
			public const int OrdersQuantity = 2131886081;
			
			public const int PercentageCompleted = 2131886082;
			
			public const int actionButton = 2131886083;
			
			public const int action_button = 2131886084;
			
			public const int addBtn = 2131886085;
			
			public const int addButton = 2131886086;
			
			public const int addComment = 2131886087;
			
			public const int addInventoryQtyLabel = 2131886088;
			
			public const int addPallet_Damaged = 2131886089;
			
			public const int addPallet_Quantity = 2131886090;
			
			public const int addPallet_ReturnLocation = 2131886091;
			
			public const int addProductBtn = 2131886092;
			
			public const int addProductButton = 2131886093;
			
			public const int addQtyButton = 2131886094;
			
			public const int alert_label = 2131886095;
			
			public const int applyButton = 2131886096;
			
			public const int areaTV = 2131886097;
			
			public const int attributesTV = 2131886098;
			
			public const int availQty = 2131886099;
			
			public const int availableQtyTextView = 2131886100;
			
			public const int avaliableQtyTextView = 2131886101;
			
			public const int backEditTextView = 2131886102;
			
			public const int backImg = 2131886103;
			
			public const int batchLotView = 2131886104;
			
			public const int binNameTV = 2131886105;
			
			public const int binsLV = 2131886106;
			
			public const int binsLayout = 2131886107;
			
			public const int binsSpinner = 2131886108;
			
			public const int btnGroup = 2131886109;
			
			public const int btnSave = 2131886110;
			
			public const int btnUnGroup = 2131886111;
			
			public const int buttonAdd = 2131886112;
			
			public const int buttonApply = 2131886113;
			
			public const int buttonDateFrom = 2131886114;
			
			public const int buttonDateTo = 2131886115;
			
			public const int buttonPrint = 2131886116;
			
			public const int buttonReset = 2131886117;
			
			public const int buttonShipVia = 2131886118;
			
			public const int buttonsLayout = 2131886119;
			
			public const int cancelBtn = 2131886120;
			
			public const int cancelButton = 2131886121;
			
			public const int cancelCount = 2131886122;
			
			public const int cancelQtyHeaderTV = 2131886123;
			
			public const int cancel_button = 2131886124;
			
			public const int catch_weight = 2131886125;
			
			public const int category = 2131886126;
			
			public const int categoryLayout = 2131886127;
			
			public const int cb = 2131886128;
			
			public const int changeImage = 2131886129;
			
			public const int chb = 2131886130;
			
			public const int check = 2131886131;
			
			public const int checkBox = 2131886132;
			
			public const int checkBoxAllProducts = 2131886133;
			
			public const int checkBoxCategories = 2131886134;
			
			public const int checkBoxImageView = 2131886135;
			
			public const int checkBoxInvSites = 2131886136;
			
			public const int checkBoxLabelFormats = 2131886137;
			
			public const int checkBoxProducts = 2131886138;
			
			public const int checkBoxReasons = 2131886139;
			
			public const int checkBoxTote = 2131886140;
			
			public const int checkBoxTruck = 2131886141;
			
			public const int checkBoxUOMs = 2131886142;
			
			public const int checkDigLayout = 2131886143;
			
			public const int checkImage = 2131886144;
			
			public const int checkInButton = 2131886145;
			
			public const int checkLayout = 2131886146;
			
			public const int checkinText = 2131886147;
			
			public const int childrenListView = 2131886148;
			
			public const int circleprogress = 2131886149;
			
			public const int clearButton = 2131886150;
			
			public const int clearSelection = 2131886151;
			
			public const int clearSelectionBtn = 2131886152;
			
			public const int clearSelectionButton = 2131886153;
			
			public const int clickLabel = 2131886154;
			
			public const int clickableLayout = 2131886155;
			
			public const int clickeable = 2131886156;
			
			public const int clickeableLayout = 2131886157;
			
			public const int clientNameText = 2131886158;
			
			public const int clientTextView = 2131886159;
			
			public const int closeMenuLayout = 2131886160;
			
			public const int code1 = 2131886161;
			
			public const int code1Layout = 2131886162;
			
			public const int code2 = 2131886163;
			
			public const int code2Layout = 2131886164;
			
			public const int code3 = 2131886165;
			
			public const int code3Layout = 2131886166;
			
			public const int code4 = 2131886167;
			
			public const int code4Layout = 2131886168;
			
			public const int collapsableLayout = 2131886169;
			
			public const int collapseImage = 2131886170;
			
			public const int collapseLayout = 2131886171;
			
			public const int collapseLayoutImage = 2131886172;
			
			public const int collapseTv = 2131886173;
			
			public const int columnordered = 2131886174;
			
			public const int columnpriceper = 2131886175;
			
			public const int columntotal = 2131886176;
			
			public const int comment = 2131886177;
			
			public const int commentET = 2131886178;
			
			public const int commentEdiTText = 2131886179;
			
			public const int commentNLayout = 2131886180;
			
			public const int commentNText = 2131886181;
			
			public const int commentPoTV = 2131886182;
			
			public const int commentTV = 2131886183;
			
			public const int commentTextView = 2131886184;
			
			public const int completeBtn = 2131886185;
			
			public const int completeButton = 2131886186;
			
			public const int configurationLayout_btnClearData = 2131886187;
			
			public const int configurationLayout_btnExportData = 2131886188;
			
			public const int configurationLayout_btnSave = 2131886189;
			
			public const int configurationLayout_btnSendLog = 2131886190;
			
			public const int configurationLayout_etCompanyId = 2131886191;
			
			public const int configurationLayout_etServerId = 2131886192;
			
			public const int configurationLayout_imgBack = 2131886193;
			
			public const int configurationLayout_tvCurrentVersion = 2131886194;
			
			public const int configurationTv = 2131886195;
			
			public const int confirmPasswordET = 2131886196;
			
			public const int confirmPasswordLayout = 2131886197;
			
			public const int continueBtn = 2131886198;
			
			public const int continueButton = 2131886199;
			
			public const int countButton = 2131886200;
			
			public const int countedButton = 2131886201;
			
			public const int countedImage = 2131886202;
			
			public const int countedImageOnserver = 2131886203;
			
			public const int countedText = 2131886204;
			
			public const int countedTextView = 2131886205;
			
			public const int counted_tv = 2131886206;
			
			public const int createPallet = 2131886207;
			
			public const int createPo = 2131886208;
			
			public const int createPoCheck = 2131886209;
			
			public const int createPoLayout = 2131886210;
			
			public const int createdOn = 2131886211;
			
			public const int customerName = 2131886212;
			
			public const int customerNameTV = 2131886213;
			
			public const int customerTV = 2131886214;
			
			public const int customerTextView = 2131886215;
			
			public const int cycleCountImage = 2131886216;
			
			public const int cycleCountLayout = 2131886217;
			
			public const int cycleCountText = 2131886218;
			
			public const int damDesc = 2131886219;
			
			public const int damageBtn = 2131886220;
			
			public const int damaged = 2131886221;
			
			public const int damagedCB = 2131886222;
			
			public const int damagedLinear = 2131886223;
			
			public const int damagedQty = 2131886224;
			
			public const int damagedTV = 2131886225;
			
			public const int damagedValue = 2131886226;
			
			public const int damagedqty = 2131886227;
			
			public const int dashboard = 2131886228;
			
			public const int dateCreated = 2131886229;
			
			public const int dateCreatedTV = 2131886230;
			
			public const int deleteBtn = 2131886231;
			
			public const int deleteButton = 2131886232;
			
			public const int descText = 2131886233;
			
			public const int descrTextView = 2131886234;
			
			public const int descripLabel = 2131886235;
			
			public const int description = 2131886236;
			
			public const int descriptionLayout = 2131886237;
			
			public const int descriptionTV = 2131886238;
			
			public const int description_tv = 2131886239;
			
			public const int detailLV = 2131886240;
			
			public const int detailLayout = 2131886241;
			
			public const int detailListView = 2131886242;
			
			public const int details = 2131886243;
			
			public const int detailsLV = 2131886244;
			
			public const int detailsLayout = 2131886245;
			
			public const int detailsList = 2131886246;
			
			public const int detailsListView = 2131886247;
			
			public const int details_lv = 2131886248;
			
			public const int detailslist = 2131886249;
			
			public const int detelteCheckbox = 2131886250;
			
			public const int detlistview = 2131886251;
			
			public const int dialogQtyEditText = 2131886252;
			
			public const int difQtyTv = 2131886253;
			
			public const int doneBtn = 2131886254;
			
			public const int doneButton = 2131886255;
			
			public const int doneButtonBtn = 2131886256;
			
			public const int downloadLayout = 2131886257;
			
			public const int drawerLayout = 2131886258;
			
			public const int dueDate = 2131886259;
			
			public const int dueDateTV = 2131886260;
			
			public const int editButton = 2131886261;
			
			public const int editPalletCapacity = 2131886262;
			
			public const int editSku = 2131886263;
			
			public const int editText2 = 2131886264;
			
			public const int editText3 = 2131886265;
			
			public const int editText4 = 2131886266;
			
			public const int editUom = 2131886267;
			
			public const int editUpc = 2131886268;
			
			public const int editWeight = 2131886269;
			
			public const int edit_button = 2131886270;
			
			public const int edit_text = 2131886271;
			
			public const int enterAddresslayout = 2131886272;
			
			public const int enteredAddr = 2131886273;
			
			public const int events_search = 2131886274;
			
			public const int expDateLayout = 2131886275;
			
			public const int expTextView = 2131886276;
			
			public const int expirationTV = 2131886277;
			
			public const int expired_label = 2131886278;
			
			public const int exportLayout = 2131886279;
			
			public const int extraLayout = 2131886280;
			
			public const int extraTextTV = 2131886281;
			
			public const int filterBtn = 2131886282;
			
			public const int filterButton = 2131886283;
			
			public const int filter_sites_done = 2131886284;
			
			public const int filter_sites_list = 2131886285;
			
			public const int filter_sites_reset = 2131886286;
			
			public const int filter_sites_searchview = 2131886287;
			
			public const int filtersite_cell_text = 2131886288;
			
			public const int finalizeButton = 2131886289;
			
			public const int finalizebutton = 2131886290;
			
			public const int firstLineTextView = 2131886291;
			
			public const int fourInches = 2131886292;
			
			public const int fromTV = 2131886293;
			
			public const int getButton = 2131886294;
			
			public const int goback = 2131886295;
			
			public const int groupButton = 2131886296;
			
			public const int groupName = 2131886297;
			
			public const int heightEdit = 2131886298;
			
			public const int historyListView = 2131886299;
			
			public const int honeywell = 2131886300;
			
			public const int imageLayout = 2131886301;
			
			public const int imageProduct = 2131886302;
			
			public const int imageView = 2131886303;
			
			public const int imgArrow = 2131886304;
			
			public const int innerListView = 2131886305;
			
			public const int invImage = 2131886306;
			
			public const int invLayout = 2131886307;
			
			public const int invParameterVale = 2131886308;
			
			public const int invText = 2131886309;
			
			public const int inventoryList = 2131886310;
			
			public const int inventoryRg = 2131886311;
			
			public const int isNewPieceTextView = 2131886312;
			
			public const int item1Button = 2131886313;
			
			public const int item2Button = 2131886314;
			
			public const int itemLabel = 2131886315;
			
			public const int itemLayout = 2131886316;
			
			public const int itemList = 2131886317;
			
			public const int itemReceiptImage = 2131886318;
			
			public const int itemReceiptLayout = 2131886319;
			
			public const int itemReceiptNumberTV = 2131886320;
			
			public const int itemReceiptText = 2131886321;
			
			public const int itemreceipt = 2131886322;
			
			public const int itemreceiptCheck = 2131886323;
			
			public const int itemreceiptTV = 2131886324;
			
			public const int label1 = 2131886325;
			
			public const int labelPrintedLabel = 2131886326;
			
			public const int labelPrinterBtn = 2131886327;
			
			public const int labelsTxt = 2131886328;
			
			public const int layout11 = 2131886329;
			
			public const int layoutResult = 2131886330;
			
			public const int layoutResult2 = 2131886331;
			
			public const int layoutShipped = 2131886332;
			
			public const int lengthEdit = 2131886333;
			
			public const int limitTV = 2131886334;
			
			public const int linLayout = 2131886335;
			
			public const int line2 = 2131886336;
			
			public const int linearLayout = 2131886337;
			
			public const int linesLV = 2131886338;
			
			public const int list = 2131886339;
			
			public const int list2 = 2131886340;
			
			public const int listView = 2131886341;
			
			public const int listViewForLines = 2131886342;
			
			public const int listViewParents = 2131886343;
			
			public const int listview = 2131886344;
			
			public const int ll = 2131886345;
			
			public const int location = 2131886346;
			
			public const int locationInfoTextView = 2131886347;
			
			public const int locationLabel = 2131886348;
			
			public const int locationLayout = 2131886349;
			
			public const int locationTV = 2131886350;
			
			public const int locationTextView = 2131886351;
			
			public const int locationTextview = 2131886352;
			
			public const int locationTv = 2131886353;
			
			public const int location_text = 2131886354;
			
			public const int location_tv = 2131886355;
			
			public const int lockedTextView = 2131886356;
			
			public const int locname = 2131886357;
			
			public const int logLayout = 2131886358;
			
			public const int loginBtn = 2131886359;
			
			public const int logoutBtnSetupScan = 2131886360;
			
			public const int logoutBtnSetupScan2 = 2131886361;
			
			public const int logoutBtnSetupScan3 = 2131886362;
			
			public const int logoutLayout = 2131886363;
			
			public const int lotEntry = 2131886364;
			
			public const int lotLayout = 2131886365;
			
			public const int lotTV = 2131886366;
			
			public const int lotTextView = 2131886367;
			
			public const int mSearch = 2131886368;
			
			public const int mainLayout = 2131886369;
			
			public const int mainMenuLayout = 2131886370;
			
			public const int mastersList = 2131886371;
			
			public const int menuImage = 2131886372;
			
			public const int menu_bugreport = 2131886373;
			
			public const int menu_exportdata = 2131886374;
			
			public const int menu_invalidate = 2131886375;
			
			public const int menu_updatesettings = 2131886376;
			
			public const int modifyPallet = 2131886377;
			
			public const int multipleBinsRB = 2131886378;
			
			public const int myCheckbox = 2131886379;
			
			public const int name = 2131886380;
			
			public const int nameLabel = 2131886381;
			
			public const int nameTV = 2131886382;
			
			public const int nameTextView = 2131886383;
			
			public const int needhelp = 2131886384;
			
			public const int newItemBtn = 2131886385;
			
			public const int newOrderButton = 2131886386;
			
			public const int newPasswordET = 2131886387;
			
			public const int newPasswordLayout = 2131886388;
			
			public const int newbarcode = 2131886389;
			
			public const int nextButton = 2131886390;
			
			public const int noLabelButton = 2131886391;
			
			public const int non_scrolled_list_view = 2131886392;
			
			public const int notReceivedReasonText = 2131886393;
			
			public const int notanyPickedText = 2131886394;
			
			public const int noteButton = 2131886395;
			
			public const int notes = 2131886396;
			
			public const int ohmain = 2131886397;
			
			public const int okButton = 2131886398;
			
			public const int onHand = 2131886399;
			
			public const int oneBinLayout = 2131886400;
			
			public const int oneBinRB = 2131886401;
			
			public const int optionsButton = 2131886402;
			
			public const int orderDetail_ProductName = 2131886403;
			
			public const int orderDetail_Qty = 2131886404;
			
			public const int orderLabel = 2131886405;
			
			public const int orderList_ClientName = 2131886406;
			
			public const int orderList_Comment = 2131886407;
			
			public const int orderList_LockedMessage = 2131886408;
			
			public const int orderList_OrderNumber = 2131886409;
			
			public const int orderList_OrderWeight = 2131886410;
			
			public const int orderList_PDate = 2131886411;
			
			public const int orderList_Percentage = 2131886412;
			
			public const int orderList_PickNumber = 2131886413;
			
			public const int orderList_PickUp = 2131886414;
			
			public const int orderList_ShipDate = 2131886415;
			
			public const int orderList_ShipVia = 2131886416;
			
			public const int orderNumber = 2131886417;
			
			public const int orderNumberTV = 2131886418;
			
			public const int orderNumberText = 2131886419;
			
			public const int orderNumberTextView = 2131886420;
			
			public const int orderNumberTv = 2131886421;
			
			public const int orderNumbersTextView = 2131886422;
			
			public const int orderTextView = 2131886423;
			
			public const int orderValue = 2131886424;
			
			public const int orderdata = 2131886425;
			
			public const int ordered = 2131886426;
			
			public const int orderedByUOMTV = 2131886427;
			
			public const int orderedQtyTV = 2131886428;
			
			public const int orderedTV = 2131886429;
			
			public const int orderedTextView = 2131886430;
			
			public const int orderedValue = 2131886431;
			
			public const int ordernumTV = 2131886432;
			
			public const int ordernumberTV = 2131886433;
			
			public const int ordersLabel = 2131886434;
			
			public const int ordersTextView = 2131886435;
			
			public const int orderslist_label = 2131886436;
			
			public const int orderslist_packedorders = 2131886437;
			
			public const int orderslist_pending = 2131886438;
			
			public const int orderslist_shipdate = 2131886439;
			
			public const int orderslist_shipvia = 2131886440;
			
			public const int originalQtyTV = 2131886441;
			
			public const int outOfStockTextView = 2131886442;
			
			public const int packButton = 2131886443;
			
			public const int packIdText = 2131886444;
			
			public const int packImage = 2131886445;
			
			public const int packLayout = 2131886446;
			
			public const int packNumber = 2131886447;
			
			public const int packNumberTextView = 2131886448;
			
			public const int packText = 2131886449;
			
			public const int packTv = 2131886450;
			
			public const int packageWeightET = 2131886451;
			
			public const int packageweightET = 2131886452;
			
			public const int packedLabel = 2131886453;
			
			public const int packnumberTV = 2131886454;
			
			public const int pagesLayout = 2131886455;
			
			public const int pallet = 2131886456;
			
			public const int palletNetWeightTV = 2131886457;
			
			public const int palletRefNumberTV = 2131886458;
			
			public const int palletText = 2131886459;
			
			public const int parTV = 2131886460;
			
			public const int parValue = 2131886461;
			
			public const int paramTV = 2131886462;
			
			public const int paramValues = 2131886463;
			
			public const int paramesTV = 2131886464;
			
			public const int parameterBtn = 2131886465;
			
			public const int parameterLayout = 2131886466;
			
			public const int parameterTV = 2131886467;
			
			public const int parameterValueText = 2131886468;
			
			public const int parameters = 2131886469;
			
			public const int parametersLabel = 2131886470;
			
			public const int parametersTV = 2131886471;
			
			public const int parametersTextView = 2131886472;
			
			public const int paramsTextView = 2131886473;
			
			public const int passwordET = 2131886474;
			
			public const int passwordLayout = 2131886475;
			
			public const int passwordLength = 2131886476;
			
			public const int pending = 2131886477;
			
			public const int pendingQty = 2131886478;
			
			public const int pickImage = 2131886479;
			
			public const int pickLayout = 2131886480;
			
			public const int pickLayout_name = 2131886481;
			
			public const int pickListListView = 2131886482;
			
			public const int pickNumber = 2131886483;
			
			public const int pickNumberText = 2131886484;
			
			public const int pickOrderIndeListView = 2131886485;
			
			public const int pick_menu_alloc_cancel = 2131886486;
			
			public const int pick_menu_comment = 2131886487;
			
			public const int pick_menu_delete_item = 2131886488;
			
			public const int pick_menu_print = 2131886489;
			
			public const int picked = 2131886490;
			
			public const int pickedLabel = 2131886491;
			
			public const int pickedTextView = 2131886492;
			
			public const int pickerCommentLayout = 2131886493;
			
			public const int pickerCommentNLayout = 2131886494;
			
			public const int pickerCommentText = 2131886495;
			
			public const int pickingOrBackStockTextView = 2131886496;
			
			public const int pickingStatus = 2131886497;
			
			public const int pkg = 2131886498;
			
			public const int plusButton = 2131886499;
			
			public const int po = 2131886500;
			
			public const int poCountTextView = 2131886501;
			
			public const int poNumText = 2131886502;
			
			public const int poNumber = 2131886503;
			
			public const int poNumberTV = 2131886504;
			
			public const int previousButtton = 2131886505;
			
			public const int price = 2131886506;
			
			public const int priceExtTv = 2131886507;
			
			public const int priceLayout = 2131886508;
			
			public const int printButton = 2131886509;
			
			public const int printImage = 2131886510;
			
			public const int printLabelBtn = 2131886511;
			
			public const int printLabelButton = 2131886512;
			
			public const int printLayout = 2131886513;
			
			public const int printSetupLayout = 2131886514;
			
			public const int printText = 2131886515;
			
			public const int printlabel_button = 2131886516;
			
			public const int prod = 2131886517;
			
			public const int prodName = 2131886518;
			
			public const int product = 2131886519;
			
			public const int productCategory = 2131886520;
			
			public const int productCode = 2131886521;
			
			public const int productIdentification = 2131886522;
			
			public const int productImage = 2131886523;
			
			public const int productImageView = 2131886524;
			
			public const int productName = 2131886525;
			
			public const int productNameLbl = 2131886526;
			
			public const int productNameTV = 2131886527;
			
			public const int productNameTextView = 2131886528;
			
			public const int productNameTxt = 2131886529;
			
			public const int productOHTV = 2131886530;
			
			public const int productOHTextView = 2131886531;
			
			public const int productParameters = 2131886532;
			
			public const int productTV = 2131886533;
			
			public const int productText = 2131886534;
			
			public const int productTextView = 2131886535;
			
			public const int productUoM = 2131886536;
			
			public const int productnameTV = 2131886537;
			
			public const int productsBtn = 2131886538;
			
			public const int productsButton = 2131886539;
			
			public const int productsText = 2131886540;
			
			public const int productslayout = 2131886541;
			
			public const int qty = 2131886542;
			
			public const int qtyBtn = 2131886543;
			
			public const int qtyButton = 2131886544;
			
			public const int qtyCaption = 2131886545;
			
			public const int qtyET = 2131886546;
			
			public const int qtyEditText = 2131886547;
			
			public const int qtyOrderedTV = 2131886548;
			
			public const int qtyPickedTV = 2131886549;
			
			public const int qtyTV = 2131886550;
			
			public const int qtyTextView = 2131886551;
			
			public const int qtyToCancelET = 2131886552;
			
			public const int qtyToCancelTextView = 2131886553;
			
			public const int qtyToPickTV = 2131886554;
			
			public const int qtyToShow = 2131886555;
			
			public const int qtyToTake = 2131886556;
			
			public const int qtyToTakeButton = 2131886557;
			
			public const int qtyToTakeTextView = 2131886558;
			
			public const int qtyTxt = 2131886559;
			
			public const int qtytocancel = 2131886560;
			
			public const int quantOrdTV = 2131886561;
			
			public const int quantRecTV = 2131886562;
			
			public const int radioButton = 2131886563;
			
			public const int radioCtn_TextView = 2131886564;
			
			public const int reasonEditText = 2131886565;
			
			public const int reasonLayout = 2131886566;
			
			public const int reasonText = 2131886567;
			
			public const int receiptPrinterBtn = 2131886568;
			
			public const int receiptQuantityTV = 2131886569;
			
			public const int receivePoCheck = 2131886570;
			
			public const int receivePoLayout = 2131886571;
			
			public const int receivedQty = 2131886572;
			
			public const int receivedTV = 2131886573;
			
			public const int receivedTextview = 2131886574;
			
			public const int receivedValue = 2131886575;
			
			public const int receivingBinsLV = 2131886576;
			
			public const int receivingDateTextView = 2131886577;
			
			public const int recountTextView = 2131886578;
			
			public const int recountedTV = 2131886579;
			
			public const int refnumTextView = 2131886580;
			
			public const int refnumberText = 2131886581;
			
			public const int refresh = 2131886582;
			
			public const int refreshBtn = 2131886583;
			
			public const int refreshButton = 2131886584;
			
			public const int refresh_button = 2131886585;
			
			public const int removeButton = 2131886586;
			
			public const int replenishSiteLayout = 2131886587;
			
			public const int replenishTextView = 2131886588;
			
			public const int resendCode = 2131886589;
			
			public const int reservedTV = 2131886590;
			
			public const int reserved_cv = 2131886591;
			
			public const int resetButton = 2131886592;
			
			public const int resetPassword = 2131886593;
			
			public const int restrictionLower = 2131886594;
			
			public const int restrictionNumber = 2131886595;
			
			public const int restrictionSpecialCharacter = 2131886596;
			
			public const int restrictionUpper = 2131886597;
			
			public const int retLayout = 2131886598;
			
			public const int retTitleLayout = 2131886599;
			
			public const int retailPrice = 2131886600;
			
			public const int returnBtn = 2131886601;
			
			public const int returnByCustomerLayout = 2131886602;
			
			public const int returnByOrderLayout = 2131886603;
			
			public const int returnLinear = 2131886604;
			
			public const int returnPackLayout = 2131886605;
			
			public const int returnQty = 2131886606;
			
			public const int returnSiteButton = 2131886607;
			
			public const int returnedQty = 2131886608;
			
			public const int returnedloc = 2131886609;
			
			public const int returnedqty = 2131886610;
			
			public const int rightTV = 2131886611;
			
			public const int routeReturnText = 2131886612;
			
			public const int routereturnImage = 2131886613;
			
			public const int routereturnLayout = 2131886614;
			
			public const int row_checkbox = 2131886615;
			
			public const int salesOrder = 2131886616;
			
			public const int salesOrderNumber = 2131886617;
			
			public const int save = 2131886618;
			
			public const int saveBtn = 2131886619;
			
			public const int saveButton = 2131886620;
			
			public const int saveWereHouseBtn = 2131886621;
			
			public const int scanSetupLayout = 2131886622;
			
			public const int searchBar = 2131886623;
			
			public const int searchBy = 2131886624;
			
			public const int searchByBtn = 2131886625;
			
			public const int searchByButton = 2131886626;
			
			public const int searchBybtn = 2131886627;
			
			public const int searchClose = 2131886628;
			
			public const int searchEditText = 2131886629;
			
			public const int searchLayout = 2131886630;
			
			public const int searchView = 2131886631;
			
			public const int searchViewPo = 2131886632;
			
			public const int searchedText = 2131886633;
			
			public const int searchview = 2131886634;
			
			public const int secondLineTextView = 2131886635;
			
			public const int selectBtn = 2131886636;
			
			public const int selectReason = 2131886637;
			
			public const int selectedCheckBox = 2131886638;
			
			public const int sendButton = 2131886639;
			
			public const int sendimage = 2131886640;
			
			public const int setSearchBar1 = 2131886641;
			
			public const int setupPrinterHeaderText = 2131886642;
			
			public const int setupPrinterItemsList = 2131886643;
			
			public const int shipButton = 2131886644;
			
			public const int shipDate = 2131886645;
			
			public const int shipDateButton = 2131886646;
			
			public const int shipDateFrom = 2131886647;
			
			public const int shipDateFromBtn = 2131886648;
			
			public const int shipDateFromButton = 2131886649;
			
			public const int shipDateText = 2131886650;
			
			public const int shipDateTextView = 2131886651;
			
			public const int shipDateTo = 2131886652;
			
			public const int shipDateToBtn = 2131886653;
			
			public const int shipDateToButton = 2131886654;
			
			public const int shipDateTv = 2131886655;
			
			public const int shipImage = 2131886656;
			
			public const int shipLayout = 2131886657;
			
			public const int shipTV = 2131886658;
			
			public const int shipViaBtn = 2131886659;
			
			public const int shipViaButton = 2131886660;
			
			public const int shipViaDateTextView = 2131886661;
			
			public const int shipViaId = 2131886662;
			
			public const int shipViaTextView = 2131886663;
			
			public const int shipViaTv = 2131886664;
			
			public const int ship_button = 2131886665;
			
			public const int shipaddress = 2131886666;
			
			public const int shipdate = 2131886667;
			
			public const int shipdateTV = 2131886668;
			
			public const int shipdate_button = 2131886669;
			
			public const int shipdate_from_btn = 2131886670;
			
			public const int shipdate_to_btn = 2131886671;
			
			public const int shipment = 2131886672;
			
			public const int shipmentDetailsLV = 2131886673;
			
			public const int shipmentLabel = 2131886674;
			
			public const int shipmentNumber = 2131886675;
			
			public const int shipmentNumberLabel = 2131886676;
			
			public const int shipmentNumberTV = 2131886677;
			
			public const int shipmentStatusLayout = 2131886678;
			
			public const int shipmentStatusList = 2131886679;
			
			public const int shipmentTextView = 2131886680;
			
			public const int shipmentTv = 2131886681;
			
			public const int shippedDateTextView = 2131886682;
			
			public const int shippedDateTxtView = 2131886683;
			
			public const int shippingLocationButton = 2131886684;
			
			public const int shipping_filter = 2131886685;
			
			public const int shipping_listview = 2131886686;
			
			public const int shipping_refresh = 2131886687;
			
			public const int shipping_searchview = 2131886688;
			
			public const int shipvia = 2131886689;
			
			public const int shipviaText = 2131886690;
			
			public const int shipvia_button = 2131886691;
			
			public const int showAllRb = 2131886692;
			
			public const int showDetails = 2131886693;
			
			public const int showDetailsTextView = 2131886694;
			
			public const int showOnlyAssignedCb = 2131886695;
			
			public const int showOutOfStockRb = 2131886696;
			
			public const int showReadyToBePickedRb = 2131886697;
			
			public const int siteFromTV = 2131886698;
			
			public const int siteInventoryList = 2131886699;
			
			public const int siteNameTV = 2131886700;
			
			public const int siteNameTextView = 2131886701;
			
			public const int siteTV = 2131886702;
			
			public const int siteTextView = 2131886703;
			
			public const int siteToTV = 2131886704;
			
			public const int siteTypeTV = 2131886705;
			
			public const int sitesLV = 2131886706;
			
			public const int sitesSearchBar = 2131886707;
			
			public const int sku = 2131886708;
			
			public const int skuLayout = 2131886709;
			
			public const int soTV = 2131886710;
			
			public const int soTv = 2131886711;
			
			public const int soidNumber = 2131886712;
			
			public const int sortByCustomerRb = 2131886713;
			
			public const int sortByDateAscRb = 2131886714;
			
			public const int sortByDateDescRb = 2131886715;
			
			public const int sortByNumberRb = 2131886716;
			
			public const int sortByPackNumberRb = 2131886717;
			
			public const int sortByShipDateRb = 2131886718;
			
			public const int sortRg = 2131886719;
			
			public const int splitbutton = 2131886720;
			
			public const int stateTv = 2131886721;
			
			public const int statusTV = 2131886722;
			
			public const int statusText = 2131886723;
			
			public const int statusTextView = 2131886724;
			
			public const int statusTv = 2131886725;
			
			public const int status_tv = 2131886726;
			
			public const int swapForTV = 2131886727;
			
			public const int swapLabel = 2131886728;
			
			public const int swap_tv = 2131886729;
			
			public const int swapedFor = 2131886730;
			
			public const int swapped = 2131886731;
			
			public const int swappedFor = 2131886732;
			
			public const int switchWarehouseLayout = 2131886733;
			
			public const int switchWarehouseList = 2131886734;
			
			public const int takeButton = 2131886735;
			
			public const int taskTV = 2131886736;
			
			public const int task_tv = 2131886737;
			
			public const int text1 = 2131886738;
			
			public const int text3 = 2131886739;
			
			public const int textInfo = 2131886740;
			
			public const int textView = 2131886741;
			
			public const int textViewName = 2131886742;
			
			public const int textViewProdName = 2131886743;
			
			public const int textViewRefNumber = 2131886744;
			
			public const int textViewSubName = 2131886745;
			
			public const int text_view = 2131886746;
			
			public const int thirdButton = 2131886747;
			
			public const int threeInches = 2131886748;
			
			public const int threeRestrictions = 2131886749;
			
			public const int titleDialog = 2131886750;
			
			public const int titleLayout = 2131886751;
			
			public const int titleTextView = 2131886752;
			
			public const int toCheck = 2131886753;
			
			public const int toLayout = 2131886754;
			
			public const int toSiteTV = 2131886755;
			
			public const int totalCountedTextView = 2131886756;
			
			public const int totalPickedTextView = 2131886757;
			
			public const int totalQty = 2131886758;
			
			public const int tote_number_tv = 2131886759;
			
			public const int trackingEdit = 2131886760;
			
			public const int transferImage = 2131886761;
			
			public const int transferLayout = 2131886762;
			
			public const int transferTV = 2131886763;
			
			public const int transferTex = 2131886764;
			
			public const int truckSessionLayout = 2131886765;
			
			public const int ttltv = 2131886766;
			
			public const int tvProductName = 2131886767;
			
			public const int txtItem = 2131886768;
			
			public const int txtName = 2131886769;
			
			public const int txtOrdered = 2131886770;
			
			public const int txtQty = 2131886771;
			
			public const int txtQtyToCancel = 2131886772;
			
			public const int txtReceived = 2131886773;
			
			public const int txtVersion = 2131886774;
			
			public const int typeLayout = 2131886775;
			
			public const int typeTV = 2131886776;
			
			public const int ucLabel = 2131886777;
			
			public const int undoAll = 2131886778;
			
			public const int undoAllButton = 2131886779;
			
			public const int undoBtn = 2131886780;
			
			public const int undoButton = 2131886781;
			
			public const int unitTextView = 2131886782;
			
			public const int uom = 2131886783;
			
			public const int uomButton = 2131886784;
			
			public const int uomFamilySpinner = 2131886785;
			
			public const int uomLayout = 2131886786;
			
			public const int uomLinearLayout = 2131886787;
			
			public const int uomRow = 2131886788;
			
			public const int uomTV = 2131886789;
			
			public const int uomTextView = 2131886790;
			
			public const int uomTv = 2131886791;
			
			public const int uomTxt = 2131886792;
			
			public const int upc = 2131886793;
			
			public const int upcLayout = 2131886794;
			
			public const int updateLayout = 2131886795;
			
			public const int usernameET = 2131886796;
			
			public const int usernameLayout = 2131886797;
			
			public const int validationLayout = 2131886798;
			
			public const int vendorName = 2131886799;
			
			public const int vendorNameTV = 2131886800;
			
			public const int vendorNameTextView = 2131886801;
			
			public const int vendorsList = 2131886802;
			
			public const int verifyButton = 2131886803;
			
			public const int viewBinsSpinner = 2131886804;
			
			public const int viewToteTV = 2131886805;
			
			public const int warehouses = 2131886806;
			
			public const int warningLayout = 2131886807;
			
			public const int weight = 2131886808;
			
			public const int weightLayout = 2131886809;
			
			public const int weightTV = 2131886810;
			
			public const int welcome = 2131886811;
			
			public const int widthEdit = 2131886812;
			
			public const int zebraScanner = 2131886813;
			
			public const int zpl = 2131886814;
			
			
			public const int action0 = 2131231211;

			public const int ActionMenu = 2131230721;

			public const int actions = 2131231229;

			public const int action_bar = 2131231212;

			public const int action_bar_activity_content = 2131231213;

			public const int action_bar_container = 2131231214;

			public const int action_bar_root = 2131231215;

			public const int action_bar_spinner = 2131231216;

			public const int action_bar_subtitle = 2131231217;

			public const int action_bar_title = 2131231218;

			public const int action_container = 2131231219;

			public const int action_context_bar = 2131231220;

			public const int action_divider = 2131231221;

			public const int action_image = 2131231222;

			public const int action_menu_divider = 2131231223;

			public const int action_menu_presenter = 2131231224;

			public const int action_mode_bar = 2131231225;

			public const int action_mode_bar_stub = 2131231226;

			public const int action_mode_close_button = 2131231227;

			public const int action_text = 2131231228;

			public const int activity_chooser_view_content = 2131231230;

			public const int @add = 2131231231;

			public const int AddButton = 2131230722;

			public const int AddComment = 2131230723;

			public const int AddExtraTote = 2131230724;

			public const int AddItem = 2131230725;

			public const int AddPOComment = 2131230726;

			public const int AddProdButton = 2131230727;

			public const int AddProductButton = 2131230728;

			public const int AddQtyButton = 2131230729;

			public const int Adjustments = 2131230730;

			public const int alertTitle = 2131231232;

			public const int AlfaLayout = 2131230731;

			public const int All = 2131230732;

			public const int all = 2131231233;

			public const int Allocated = 2131230733;

			public const int ALT = 2131230720;

			public const int always = 2131231234;

			public const int ApplyButton = 2131230734;

			public const int AreaName = 2131230735;

			public const int @async = 2131231235;

			public const int auto = 2131231236;

			public const int Available = 2131230736;

			public const int AverageWeight = 2131230737;

			public const int BackIV = 2131230738;

			public const int barcodeImg = 2131231237;

			public const int Batch = 2131230739;

			public const int beginning = 2131231238;

			public const int Bins = 2131230741;

			public const int BinSpinner = 2131230740;

			public const int black_bold_text = 2131231239;

			public const int blocking = 2131231240;

			public const int bluetoothAddress = 2131231241;

			public const int bottom = 2131231242;

			public const int browser_actions_header_text = 2131231243;

			public const int browser_actions_menu_items = 2131231246;

			public const int browser_actions_menu_item_icon = 2131231244;

			public const int browser_actions_menu_item_text = 2131231245;

			public const int browser_actions_menu_view = 2131231247;

			public const int button1 = 2131231248;

			public const int button2 = 2131231249;

			public const int button3 = 2131231250;

			public const int buttonPanel = 2131231251;

			public const int CancelButton = 2131230743;

			public const int cancel_action = 2131231252;

			public const int CasesRb = 2131230744;

			public const int Categories = 2131230745;

			public const int CategoriesButton = 2131230746;

			public const int CategorizedCheckBox = 2131230747;

			public const int CategorizedSwitch = 2131230748;

			public const int Category = 2131230749;

			public const int center = 2131231253;

			public const int center_horizontal = 2131231254;

			public const int center_vertical = 2131231255;

			public const int ChageUserTV = 2131230750;

			public const int ChangeImage = 2131230751;

			public const int ChasingDots = 2131230752;

			public const int CheckBox = 2131230753;

			public const int checkbox = 2131231258;

			public const int checkBox1 = 2131231256;

			public const int checkDigitImg = 2131231257;

			public const int CheckedQty = 2131230760;

			public const int CheckInButton = 2131230754;

			public const int CheckInImg = 2131230755;

			public const int CheckInTxt = 2131230756;

			public const int CheckInvButton = 2131230757;

			public const int CheckInvImg = 2131230758;

			public const int CheckInvTxt = 2131230759;

			public const int chronometer = 2131231259;

			public const int Circle = 2131230761;

			public const int ClearButton = 2131230762;

			public const int ClearDataButton = 2131230763;

			public const int ClearSelectionButton = 2131230764;

			public const int ClickeableLayout = 2131230765;

			public const int ClientName = 2131230766;

			public const int ClientPickOrders = 2131230767;

			public const int clip_horizontal = 2131231260;

			public const int clip_vertical = 2131231261;

			public const int CloseImage = 2131230768;

			public const int Code1 = 2131230769;

			public const int Code1Layout = 2131230770;

			public const int Code2 = 2131230771;

			public const int Code2Layout = 2131230772;

			public const int Code3 = 2131230773;

			public const int Code3Layout = 2131230774;

			public const int Code4 = 2131230775;

			public const int Code4Layout = 2131230776;

			public const int collapseActionView = 2131231262;

			public const int CollapseImage = 2131230777;

			public const int CollapseLayout = 2131230778;

			public const int Comment = 2131230779;

			public const int Company = 2131230780;

			public const int CompanyIdET = 2131230781;

			public const int CompanyIdLayout = 2131230782;

			public const int CompleteButton = 2131230783;

			public const int Configuration = 2131230784;

			public const int ConfigurationLayoutExportData = 2131230785;

			public const int ConfigurationLayoutInternetServer = 2131230786;

			public const int ConfigurationLayoutPort = 2131230787;

			public const int ConfigurationLayoutSendLogFile = 2131230788;

			public const int ConfigurationLayoutSetupPrinter = 2131230789;

			public const int ConfigurationLayoutVersion = 2131230790;

			public const int configurationMenuSave = 2131231263;

			public const int ConfigurationTV = 2131230791;

			public const int ConfirmPasswordET = 2131230792;

			public const int ConfirmPasswordLayout = 2131230793;

			public const int ContactsList = 2131230795;

			public const int ContactUsLayout = 2131230794;

			public const int container = 2131231264;

			public const int content = 2131231265;

			public const int contentPanel = 2131231266;

			public const int content_frame2 = 2131231267;

			public const int ContinueBtn = 2131230796;

			public const int ContinueButton = 2131230797;

			public const int coordinator = 2131231268;

			public const int CountButton = 2131230798;

			public const int Counted = 2131230799;

			public const int CountedQty = 2131230800;

			public const int CreatedDate = 2131230804;

			public const int CreatedOn = 2131230805;

			public const int CreatePallet = 2131230801;

			public const int CreatePurchaseOrder = 2131230802;

			public const int CreatePurchaseOrderCheck = 2131230803;

			public const int CTRL = 2131230742;

			public const int CubeGrid = 2131230806;

			public const int currentPage = 2131231269;

			public const int CurrentVersionTv = 2131230807;

			public const int custom = 2131231270;

			public const int Customer = 2131230808;

			public const int CustomerName = 2131230809;

			public const int customPanel = 2131231271;

			public const int CycleCountButton = 2131230810;

			public const int CycleCountImg = 2131230811;

			public const int CycleCountTxt = 2131230812;

			public const int DamageButton = 2131230813;

			public const int Damaged = 2131230815;

			public const int DamagedCheckBox = 2131230816;

			public const int DamagedLayout = 2131230817;

			public const int DamagedQty = 2131230818;

			public const int DamagedQtyET = 2131230819;

			public const int DamagedRow = 2131230820;

			public const int DamageLayout = 2131230814;

			public const int DashboardLabel = 2131230821;

			public const int DateAsc = 2131230822;

			public const int DateDesc = 2131230823;

			public const int decor_content_parent = 2131231272;

			public const int DefaultLabelPrinter = 2131230824;

			public const int DefaultReceiptPrinter = 2131230825;

			public const int default_activity_button = 2131231273;

			public const int DeleteButton = 2131230826;

			public const int design_bottom_sheet = 2131231274;

			public const int design_menu_item_action_area = 2131231275;

			public const int design_menu_item_action_area_stub = 2131231276;

			public const int design_menu_item_text = 2131231277;

			public const int design_navigation_view = 2131231278;

			public const int DetailsList = 2131230827;

			public const int Difference = 2131230828;

			public const int DimensionReqTV = 2131230829;

			public const int disableHome = 2131231279;

			public const int DmagedCB = 2131230830;

			public const int DoneButton = 2131230831;

			public const int DoubleBounce = 2131230832;

			public const int DownloadData = 2131230833;

			public const int Driver = 2131230834;

			public const int DriverButton = 2131230835;

			public const int DueDate = 2131230836;

			public const int EditButton = 2131230837;

			public const int editText1 = 2131231280;

			public const int edit_query = 2131231281;

			public const int EmptyButton = 2131230838;

			public const int EmptyImg = 2131230839;

			public const int EmptyTxt = 2131230840;

			public const int end = 2131231282;

			public const int end_padder = 2131231283;

			public const int enterAddressLayout = 2131231284;

			public const int enterAlways = 2131231285;

			public const int enterAlwaysCollapsed = 2131231286;

			public const int exitUntilCollapsed = 2131231287;

			public const int expanded_menu = 2131231289;

			public const int expand_activities_button = 2131231288;

			public const int Expiration = 2131230841;

			public const int ExpirationButton = 2131230842;

			public const int ExpirationDate = 2131230843;

			public const int ExpirationLayout = 2131230844;

			public const int ExportData = 2131230845;

			public const int ExportDataButton = 2131230846;

			public const int FadingCircle = 2131230849;

			public const int familyUoM = 2131231290;

			public const int fill = 2131231291;

			public const int FILL = 2131230847;

			public const int filled = 2131231294;

			public const int fill_horizontal = 2131231292;

			public const int fill_vertical = 2131231293;

			public const int filter = 2131231295;

			public const int FilterApply = 2131230850;

			public const int FilterButton = 2131230851;

			public const int FilterReset = 2131230852;

			public const int FinalizeButton = 2131230853;

			public const int finishButton = 2131231296;

			public const int firstPage = 2131231297;

			public const int FirstProduct = 2131230854;

			public const int @fixed = 2131231298;

			public const int FoldingCube = 2131230855;

			public const int forever = 2131231299;

			public const int FourInches = 2131230856;

			public const int frameLayout1 = 2131231300;

			public const int From = 2131230857;

			public const int FUNCTION = 2131230848;

			public const int generateButton = 2131231301;

			public const int GenerateLot = 2131230860;

			public const int generateLotLayout = 2131231302;

			public const int GenLotMfgDateLayout = 2131230858;

			public const int GenLotMfgLotLayout = 2131230859;

			public const int ghost_view = 2131231303;

			public const int gifImageView = 2131231304;

			public const int GroupAllButton = 2131230861;

			public const int GroupButton = 2131230862;

			public const int GroupTV = 2131230863;

			public const int group_divider = 2131231305;

			public const int HeaderLayout = 2131230864;

			public const int HeightET = 2131230865;

			public const int home = 2131231306;

			public const int homeAsUp = 2131231307;

			public const int HoneywellDevice = 2131230866;

			public const int icon = 2131231308;

			public const int icon_group = 2131231309;

			public const int ifRoom = 2131231310;

			public const int image = 2131231311;

			public const int ImageCheckBox = 2131230868;

			public const int ImageSwitch = 2131230869;

			public const int imageView1 = 2131231312;

			public const int imageView111 = 2131231313;

			public const int imageView2 = 2131231314;

			public const int imageView3 = 2131231315;

			public const int info = 2131231316;

			public const int InfoText = 2131230870;

			public const int InventoryLabel = 2131230871;

			public const int InventoryList = 2131230872;

			public const int InventorySites = 2131230873;

			public const int invisible = 2131231317;

			public const int IRCount = 2131230867;

			public const int italic = 2131231318;

			public const int ItemLabel = 2131230874;

			public const int ItemReceipt = 2131230875;

			public const int ItemReceiptButton = 2131230876;

			public const int ItemReceiptCheck = 2131230877;

			public const int ItemReceiptImg = 2131230878;

			public const int ItemReceiptNumber = 2131230879;

			public const int ItemReceiptTxt = 2131230880;

			public const int item_touch_helper_previous_elevation = 2131231319;

			public const int iv_photo = 2131231320;

			public const int labeled = 2131231321;

			public const int LabelFormats = 2131230881;

			public const int LabelPrinted = 2131230882;

			public const int largeLabel = 2131231322;

			public const int lastPage = 2131231323;

			public const int layout_main = 2131231324;

			public const int layout_main_Menu = 2131231325;

			public const int left = 2131231326;

			public const int LengthET = 2131230883;

			public const int line1 = 2131231327;

			public const int line3 = 2131231328;

			public const int linearLayout1 = 2131231329;

			public const int linearLayout10 = 2131231330;

			public const int linearLayout11 = 2131231331;

			public const int linearLayout12 = 2131231332;

			public const int linearLayout13 = 2131231333;

			public const int linearLayout14 = 2131231334;

			public const int linearLayout15 = 2131231335;

			public const int linearLayout16 = 2131231336;

			public const int linearLayout17 = 2131231337;

			public const int linearLayout2 = 2131231338;

			public const int linearLayout222 = 2131231339;

			public const int linearLayout2222 = 2131231340;

			public const int linearLayout2223 = 2131231341;

			public const int linearLayout2224 = 2131231342;

			public const int linearLayout2225 = 2131231343;

			public const int linearLayout3 = 2131231344;

			public const int linearLayout4 = 2131231345;

			public const int linearLayout5 = 2131231346;

			public const int linearLayout55 = 2131231347;

			public const int linearLayout56 = 2131231348;

			public const int linearLayout57 = 2131231349;

			public const int linearLayout58 = 2131231350;

			public const int linearLayout6 = 2131231351;

			public const int linearLayout66 = 2131231352;

			public const int linearLayout666 = 2131231353;

			public const int linearLayout6666 = 2131231354;

			public const int linearLayout66666 = 2131231355;

			public const int linearLayout7 = 2131231356;

			public const int linearLayout8 = 2131231357;

			public const int linearLayout9 = 2131231358;

			public const int listMode = 2131231359;

			public const int listView1 = 2131231360;

			public const int listViewCheckInDetails = 2131231361;

			public const int list_header_title = 2131231362;

			public const int list_item = 2131231363;

			public const int list_item_title = 2131231364;

			public const int LoadTruckButton = 2131230884;

			public const int LoadTruckImg = 2131230885;

			public const int LoadTruckTxt = 2131230886;

			public const int LocateOptionsLayout = 2131230887;

			public const int Location = 2131230888;

			public const int LocationLabel = 2131230889;

			public const int LocationLayout = 2131230890;

			public const int LocationReqTV = 2131230891;

			public const int LockedImage = 2131230892;

			public const int LogedUsername = 2131230894;

			public const int LoginActivityLayoutLogin = 2131230895;

			public const int LoginActivityPassword = 2131230896;

			public const int LoginActivityRemember = 2131230897;

			public const int LoginActivityRememberLayout = 2131230898;

			public const int LoginActivityUsername = 2131230899;

			public const int LoginButton = 2131230900;

			public const int loginMenuConfiguration = 2131231365;

			public const int loginMenuLoademployees = 2131231366;

			public const int LogOut = 2131230893;

			public const int Lot = 2131230901;

			public const int lotEntryLayout = 2131231367;

			public const int LotExpiration = 2131230902;

			public const int LotLayout = 2131230903;

			public const int LotReference = 2131230904;

			public const int LotReferenceLayout = 2131230905;

			public const int MainLayout = 2131230913;

			public const int mainMenuAbout = 2131231368;

			public const int mainMenuAdvanced = 2131231369;

			public const int mainMenuPrintLabel = 2131231370;

			public const int mainMenuSendDebugData = 2131231371;

			public const int mainMenuSendLog = 2131231372;

			public const int mainMenuUpdateData = 2131231373;

			public const int mainMenuUpdateSettings = 2131231374;

			public const int ManufactureInfoLayout = 2131230914;

			public const int masked = 2131231375;

			public const int media_actions = 2131231376;

			public const int menu = 2131231377;

			public const int message = 2131231378;

			public const int MessageTV = 2131230915;

			public const int META = 2131230906;

			public const int MFGDate = 2131230907;

			public const int MFGDateButton = 2131230908;

			public const int MFGExpirationDate = 2131230909;

			public const int MFGLayout = 2131230910;

			public const int MFGLot = 2131230911;

			public const int MFGLotEntry = 2131230912;

			public const int middle = 2131231379;

			public const int mini = 2131231380;

			public const int ModifyPallet = 2131230916;

			public const int mtrl_child_content_container = 2131231381;

			public const int mtrl_internal_children_alpha_tag = 2131231382;

			public const int MultipleBinsRB = 2131230918;

			public const int MultiplePulse = 2131230919;

			public const int MultiplePulseRing = 2131230920;

			public const int multiply = 2131231383;

			public const int MultToteCheck = 2131230917;

			public const int myDrawer = 2131231384;

			public const int Name = 2131230921;

			public const int navigation_dashboard = 2131231385;

			public const int navigation_header_container = 2131231386;

			public const int navigation_home = 2131231387;

			public const int NeedHelp = 2131230922;

			public const int never = 2131231388;

			public const int NewPasswordET = 2131230923;

			public const int NewPasswordLayout = 2131230924;

			public const int NextButton = 2131230925;

			public const int none = 2131231390;

			public const int nonScrollListView1 = 2131231389;

			public const int normal = 2131231391;

			public const int notification_background = 2131231392;

			public const int notification_main_column = 2131231393;

			public const int notification_main_column_container = 2131231394;

			public const int NotReturnedButton = 2131230926;

			public const int OHMainSite = 2131230927;

			public const int OhMainSite = 2131230928;

			public const int OneBinRb = 2131230930;

			public const int OneToteCheck = 2131230931;

			public const int OnHand = 2131230929;

			public const int OrderDetails = 2131230932;

			public const int Ordered = 2131230935;

			public const int OrderLayout = 2131230933;

			public const int OrderNumber = 2131230934;

			public const int OrdersAssignedToPicker = 2131230936;

			public const int OrdersToShow = 2131230937;

			public const int OriginalQty = 2131230938;

			public const int outline = 2131231395;

			public const int OutOfStock = 2131230939;

			public const int Package = 2131230949;

			public const int PackageList = 2131230950;

			public const int PackageWeight = 2131230951;

			public const int Packaging = 2131230952;

			public const int PackagingLayout = 2131230953;

			public const int PackButton = 2131230942;

			public const int PackDescription = 2131230943;

			public const int PackLocation = 2131230944;

			public const int PackNumber = 2131230945;

			public const int PackOrderButton = 2131230946;

			public const int PackOrderImg = 2131230947;

			public const int PackOrderTxt = 2131230948;

			public const int PacksCount = 2131230954;

			public const int PagesLayout = 2131230955;

			public const int PalletCapacity = 2131230956;

			public const int PalletRefNumber = 2131230957;

			public const int parallax = 2131231396;

			public const int Parameter = 2131230958;

			public const int Parameters = 2131230961;

			public const int ParameterTable = 2131230959;

			public const int ParameterValues = 2131230960;

			public const int paramValueSet = 2131231397;

			public const int parentPanel = 2131231398;

			public const int parent_matrix = 2131231399;

			public const int PasswordET = 2131230962;

			public const int PasswordLayout = 2131230963;

			public const int PasswordLength = 2131230964;

			public const int Pending = 2131230965;

			public const int Picked = 2131230972;

			public const int PickerComment = 2131230973;

			public const int PickLayout = 2131230966;

			public const int PickNumber = 2131230967;

			public const int PickOrderButton = 2131230968;

			public const int PickOrderDetails = 2131230969;

			public const int PickOrderImg = 2131230970;

			public const int PickOrderText = 2131230971;

			public const int PicksCount = 2131230974;

			public const int pin = 2131231400;

			public const int POCount = 2131230940;

			public const int points1 = 2131231401;

			public const int points2 = 2131231402;

			public const int PONumber = 2131230941;

			public const int PreviousButton = 2131230975;

			public const int Print = 2131230976;

			public const int PrintButton = 2131230977;

			public const int PrinterCopies = 2131230982;

			public const int PrinterCopyLayout = 2131230983;

			public const int PrinterHeader = 2131230984;

			public const int PrinterList = 2131230985;

			public const int PrinterOptions = 2131230986;

			public const int PrintLabel = 2131230978;

			public const int PrintLabelButton = 2131230979;

			public const int PrintLabelImg = 2131230980;

			public const int printLabelProductNameInput = 2131231403;

			public const int printLabelProductNameLabel = 2131231404;

			public const int printLabelSKUInput = 2131231405;

			public const int PrintLabelTxt = 2131230981;

			public const int Product = 2131230987;

			public const int ProductDetailsCategory = 2131230988;

			public const int ProductDetailsCategoryLayout = 2131230989;

			public const int ProductDetailsImage = 2131230990;

			public const int ProductDetailsImageLayout = 2131230991;

			public const int ProductDetailsLocation = 2131230992;

			public const int ProductDetailsLocationLayout = 2131230993;

			public const int ProductDetailsName = 2131230994;

			public const int ProductDetailsPrice = 2131230995;

			public const int ProductDetailsPriceLayout = 2131230996;

			public const int ProductDetailsSkuLayout = 2131230997;

			public const int ProductDetailsSkuTextView = 2131230998;

			public const int ProductDetailsUPC = 2131230999;

			public const int ProductDetailsUPCLayout = 2131231000;

			public const int ProductDetailsWeight = 2131231001;

			public const int ProductDetailsWeightLayout = 2131231002;

			public const int ProductImage = 2131231003;

			public const int ProductName = 2131231004;

			public const int Productname = 2131231005;

			public const int Products = 2131231006;

			public const int ProductsBtn = 2131231007;

			public const int ProductsButton = 2131231008;

			public const int ProductsImg = 2131231009;

			public const int ProductsTxt = 2131231010;

			public const int progress2 = 2131231406;

			public const int progress_circular = 2131231407;

			public const int progress_horizontal = 2131231408;

			public const int Pulse = 2131231011;

			public const int PulseRing = 2131231012;

			public const int PurchaseOrderCheck = 2131231013;

			public const int Qty = 2131231014;

			public const int QtyButton = 2131231015;

			public const int QtyCountedLabel = 2131231016;

			public const int QtyET = 2131231017;

			public const int QtyLabel = 2131231018;

			public const int QtyLayout = 2131231019;

			public const int QtyPicked = 2131231020;

			public const int QtyRow = 2131231021;

			public const int QtyToCancel = 2131231022;

			public const int QtyToCancelButton = 2131231023;

			public const int QtyToPack = 2131231024;

			public const int QtyToPick = 2131231025;

			public const int QtyToSwap = 2131231026;

			public const int radio = 2131231409;

			public const int radioButton1 = 2131231410;

			public const int radioButton2 = 2131231411;

			public const int radioGroup1 = 2131231412;

			public const int radioGroup2 = 2131231413;

			public const int radioGroup3 = 2131231414;

			public const int ReadyToBePicked = 2131231027;

			public const int Reason = 2131231028;

			public const int Reasons = 2131231029;

			public const int Received = 2131231031;

			public const int ReceivePurchaseOrder = 2131231030;

			public const int ReceivingBins = 2131231032;

			public const int ReceivingBinsLayout = 2131231033;

			public const int RecountStatus = 2131231034;

			public const int RefreshButton = 2131231035;

			public const int ResendCode = 2131231036;

			public const int ResetButton = 2131231037;

			public const int ResetOption = 2131231038;

			public const int ResetPassword = 2131231039;

			public const int RestrictionLowerCase = 2131231040;

			public const int RestrictionNumber = 2131231041;

			public const int RestrictionSpecialCharacter = 2131231042;

			public const int RestrictionUpperCase = 2131231043;

			public const int ReturnButton = 2131231044;

			public const int ReturnByCustomer = 2131231045;

			public const int ReturnByOrder = 2131231046;

			public const int ReturnByOrderCheck = 2131231047;

			public const int ReturnByPack = 2131231048;

			public const int ReturnByPackCheck = 2131231049;

			public const int ReturnedLayout = 2131231053;

			public const int ReturnedLocation = 2131231054;

			public const int ReturnedQty = 2131231055;

			public const int ReturnedQtyET = 2131231056;

			public const int ReturnLayout = 2131231050;

			public const int ReturnLocationLayout = 2131231052;

			public const int ReturnLocButton = 2131231051;

			public const int right = 2131231415;

			public const int right_icon = 2131231416;

			public const int right_side = 2131231417;

			public const int RotatingCircle = 2131231057;

			public const int RotatingPlane = 2131231058;

			public const int RouteReturnButton = 2131231059;

			public const int RouteReturnImg = 2131231060;

			public const int RouteReturnTxt = 2131231061;

			public const int SalesOrder = 2131231066;

			public const int SalesOrderNumber = 2131231067;

			public const int SalesOrders = 2131231069;

			public const int SalesOrderTV = 2131231068;

			public const int Save = 2131231070;

			public const int SaveBtn = 2131231071;

			public const int SaveButton = 2131231072;

			public const int save_image_matrix = 2131231418;

			public const int save_non_transition_alpha = 2131231419;

			public const int save_scale_type = 2131231420;

			public const int screen = 2131231421;

			public const int scroll = 2131231422;

			public const int scrollable = 2131231427;

			public const int scrollIndicatorDown = 2131231423;

			public const int scrollIndicatorUp = 2131231424;

			public const int scrollView = 2131231425;

			public const int scrollView1 = 2131231426;

			public const int SearchBar = 2131231073;

			public const int SearchBy = 2131231074;

			public const int SearchByButton = 2131231075;

			public const int SearchByLocation = 2131231076;

			public const int SearchByProduct = 2131231077;

			public const int SearchClose = 2131231078;

			public const int SearchedText = 2131231082;

			public const int SearchImg = 2131231079;

			public const int SearchLayout = 2131231080;

			public const int SearchView = 2131231081;

			public const int searchView1 = 2131231428;

			public const int search_badge = 2131231429;

			public const int search_bar = 2131231430;

			public const int search_button = 2131231431;

			public const int search_close_btn = 2131231432;

			public const int search_edit_frame = 2131231433;

			public const int search_go_btn = 2131231434;

			public const int search_mag_icon = 2131231435;

			public const int search_plate = 2131231436;

			public const int search_src_text = 2131231437;

			public const int search_voice_btn = 2131231438;

			public const int selected = 2131231440;

			public const int SelectReasonButton = 2131231083;

			public const int select_dialog_listview = 2131231439;

			public const int SendButton = 2131231084;

			public const int SendEmailCompName = 2131231085;

			public const int SendEmailDescription = 2131231086;

			public const int SendEmailName = 2131231087;

			public const int SendEmailPhone = 2131231088;

			public const int SendEmailSendButton = 2131231089;

			public const int SendLogButton = 2131231090;

			public const int SendLogFile = 2131231091;

			public const int ServerIdET = 2131231092;

			public const int ServerIdLayout = 2131231093;

			public const int SessionDate = 2131231094;

			public const int SessionNumber = 2131231095;

			public const int setEditable = 2131231441;

			public const int SetupPrinter = 2131231096;

			public const int SetupScanner = 2131231097;

			public const int SHIFT = 2131231062;

			public const int ShipButton = 2131231098;

			public const int ShipDate = 2131231099;

			public const int ShipDateButton = 2131231100;

			public const int ShipDateFrom = 2131231101;

			public const int ShipDateReqTV = 2131231102;

			public const int ShipDateTo = 2131231104;

			public const int ShipDateTV = 2131231103;

			public const int Shipment = 2131231109;

			public const int ShipmentNumber = 2131231110;

			public const int ShipmentTV = 2131231111;

			public const int ShippingBinButton = 2131231112;

			public const int ShipVia = 2131231105;

			public const int ShipViaButton = 2131231106;

			public const int ShipViaReqTV = 2131231107;

			public const int ShipViaTV = 2131231108;

			public const int Short = 2131231113;

			public const int shortcut = 2131231442;

			public const int ShowAll = 2131231114;

			public const int ShowAllOrders = 2131231115;

			public const int ShowCounted = 2131231116;

			public const int showCustom = 2131231443;

			public const int showHome = 2131231444;

			public const int showTitle = 2131231445;

			public const int ShowUncounted = 2131231117;

			public const int Site = 2131231118;

			public const int SiteName = 2131231119;

			public const int SitesList = 2131231120;

			public const int SkipButton = 2131231121;

			public const int SKU = 2131231063;

			public const int SkuCheckBox = 2131231122;

			public const int SkuSwitch = 2131231123;

			public const int smallLabel = 2131231446;

			public const int snackbar_action = 2131231447;

			public const int snackbar_text = 2131231448;

			public const int snap = 2131231449;

			public const int snapMargins = 2131231450;

			public const int SortByCustomer = 2131231124;

			public const int SortByLayout = 2131231125;

			public const int SortByNumber = 2131231126;

			public const int SortByShipDate = 2131231127;

			public const int Sorting = 2131231128;

			public const int SourceSite = 2131231129;

			public const int Space = 2131231130;

			public const int space1 = 2131231451;

			public const int spacer = 2131231452;

			public const int spinner1 = 2131231453;

			public const int SplitButton = 2131231131;

			public const int split_action_bar = 2131231454;

			public const int src_atop = 2131231455;

			public const int src_in = 2131231456;

			public const int src_over = 2131231457;

			public const int Stage = 2131231132;

			public const int start = 2131231458;

			public const int StartedOn = 2131231133;

			public const int Status = 2131231134;

			public const int StatusLayout = 2131231135;

			public const int status_bar_latest_event_content = 2131231459;

			public const int Step1Next = 2131231136;

			public const int Step2Next = 2131231137;

			public const int Step3Next = 2131231138;

			public const int stretch = 2131231460;

			public const int STROKE = 2131231064;

			public const int submenuarrow = 2131231461;

			public const int submit_area = 2131231462;

			public const int Swapped = 2131231139;

			public const int SwitchAll = 2131231140;

			public const int SwitchOS = 2131231141;

			public const int SwitchWarehouse = 2131231142;

			public const int SwithLayout = 2131231143;

			public const int SYM = 2131231065;

			public const int tabMode = 2131231463;

			public const int TabText = 2131231144;

			public const int tag_transition_group = 2131231464;

			public const int tag_unhandled_key_event_manager = 2131231465;

			public const int tag_unhandled_key_listeners = 2131231466;

			public const int Task = 2131231145;

			public const int TaskStatus = 2131231146;

			public const int text = 2131231467;

			public const int Text = 2131231147;

			public const int text2 = 2131231468;

			public const int textinput_counter = 2131231486;

			public const int textinput_error = 2131231487;

			public const int textinput_helper_text = 2131231488;

			public const int textSpacerNoButtons = 2131231469;

			public const int textSpacerNoTitle = 2131231470;

			public const int textStart = 2131231471;

			public const int textView1 = 2131231472;

			public const int textView10 = 2131231473;

			public const int textView11 = 2131231474;

			public const int textView13 = 2131231475;

			public const int textView2 = 2131231476;

			public const int textView22 = 2131231477;

			public const int textView3 = 2131231478;

			public const int textView4 = 2131231479;

			public const int textView5 = 2131231480;

			public const int textView6 = 2131231481;

			public const int textView7 = 2131231482;

			public const int textView8 = 2131231483;

			public const int textView9 = 2131231484;

			public const int text_input_password_toggle = 2131231485;

			public const int ThreeBounce = 2131231148;

			public const int ThreeInches = 2131231149;

			public const int ThreeRestrictions = 2131231150;

			public const int time = 2131231489;

			public const int title = 2131231490;

			public const int titleDividerNoCustom = 2131231491;

			public const int title_template = 2131231492;

			public const int To = 2131231151;

			public const int top = 2131231493;

			public const int topPanel = 2131231494;

			public const int TotalCounted = 2131231152;

			public const int TotalPicked = 2131231153;

			public const int Tote = 2131231154;

			public const int Totes = 2131231155;

			public const int touch_outside = 2131231495;

			public const int TrackingNumber = 2131231156;

			public const int TrackingReqTV = 2131231157;

			public const int TransferButton = 2131231158;

			public const int TransferImg = 2131231159;

			public const int TransferOrder = 2131231160;

			public const int TransferOrderCheck = 2131231161;

			public const int TransferToDamaged = 2131231162;

			public const int TransferToReturnsite = 2131231163;

			public const int TransferTxt = 2131231164;

			public const int transition_current_scene = 2131231496;

			public const int transition_layout_save = 2131231497;

			public const int transition_position = 2131231498;

			public const int transition_scene_layoutid_cache = 2131231499;

			public const int transition_transform = 2131231500;

			public const int transmitCheckDigit = 2131231501;

			public const int Truck = 2131231165;

			public const int TruckName = 2131231166;

			public const int Trucks = 2131231169;

			public const int TruckSessions = 2131231167;

			public const int TruckSessionsCheck = 2131231168;

			public const int UndoAll = 2131231171;

			public const int UndoAllButton = 2131231172;

			public const int UndoButton = 2131231173;

			public const int UngroupButton = 2131231174;

			public const int uniform = 2131231502;

			public const int UnitOfMeasure = 2131231175;

			public const int UnitOfMeasures = 2131231176;

			public const int UnitsRb = 2131231177;

			public const int unlabeled = 2131231503;

			public const int Unloaded = 2131231178;

			public const int UnpackButton = 2131231179;

			public const int Unpick = 2131231180;

			public const int UoM = 2131231181;

			public const int UoMButton = 2131231182;

			public const int UoMLayout = 2131231183;

			public const int UoMRow = 2131231184;

			public const int up = 2131231504;

			public const int UPC = 2131231170;

			public const int UpcCheckBox = 2131231185;

			public const int UpcSwitch = 2131231186;

			public const int UpdateSettings = 2131231187;

			public const int useLogo = 2131231505;

			public const int Username = 2131231188;

			public const int UsernameET = 2131231189;

			public const int UsernameLayout = 2131231190;

			public const int ValuesNotMatch = 2131231191;

			public const int ValuesNotMatchLayout = 2131231192;

			public const int VendorName = 2131231193;

			public const int VerifyButton = 2131231194;

			public const int VersionLayout = 2131231195;

			public const int VersionTV = 2131231196;

			public const int ViewTotes = 2131231197;

			public const int view_offset_helper = 2131231506;

			public const int visible = 2131231507;

			public const int WanderingCubes = 2131231198;

			public const int WarningLayout = 2131231199;

			public const int Wave = 2131231200;

			public const int Weight = 2131231201;

			public const int WeightCheckBox = 2131231202;

			public const int WeightLabel = 2131231203;

			public const int WeightLayout = 2131231204;

			public const int WeightReqTV = 2131231205;

			public const int WeightSwitch = 2131231206;

			public const int BrarenoLayout = 2131231207;

			public const int WidthET = 2131231208;

			public const int withText = 2131231508;

			public const int wrap_content = 2131231509;

			public const int ZebraDevice = 2131231209;

			public const int Zpl = 2131231210;
		}
	}
}
#pragma warning restore 1591

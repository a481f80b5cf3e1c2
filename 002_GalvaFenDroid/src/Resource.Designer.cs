#pragma warning disable 1591

using System.Runtime.CompilerServices;
using Android.Runtime;

namespace GalvaFen.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute {
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute() {
			}
		}
		
		public class Boolean {
			
			// aapt resource value: 0x7f010000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f010001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f010002
			public const int config_materialPreferenceIconSpaceReserved = 2130968578;
			
			// aapt resource value: 0x7f010003
			public const int mtrl_btn_textappearance_all_caps = 2130968579;
			
			static Boolean() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Boolean() {
			}
		}

		public partial class Color
		{
			static Color ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}

			private Color ()
			{
			}
		}
		
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int exclamation = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int adm_logo = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int adm_logo_simple = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int chevron_right = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int directions = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int empty_vouchers = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int f_1 = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int f_1242 = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int f_1246 = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int f_1264 = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int f_1268 = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int f_1284 = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int f_1340 = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int f_1345 = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int f_1441 = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int f_1473 = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int f_1649 = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int f_1664 = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int f_1670 = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int f_1671 = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int f_1684 = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int f_1721 = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int f_1758 = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int f_1767 = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int f_1784 = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int f_1787 = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int f_1809 = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int f_1868 = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int f_1869 = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int f_1876 = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int f_20 = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int f_211 = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int f_212 = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int f_213 = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int f_216 = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int f_218 = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int f_220 = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int f_221 = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int f_222 = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int f_223 = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int f_224 = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int f_225 = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int f_226 = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int f_227 = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int f_228 = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int f_229 = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int f_230 = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int f_231 = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int f_232 = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int f_233 = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int f_234 = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int f_235 = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int f_236 = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int f_237 = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int f_238 = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int f_239 = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int f_240 = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int f_241 = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int f_242 = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int f_243 = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int f_244 = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int f_245 = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int f_248 = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int f_249 = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int f_250 = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int f_251 = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int f_252 = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int f_253 = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int f_254 = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int f_255 = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int f_256 = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int f_257 = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int f_258 = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int f_260 = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int f_261 = 2131230794;
			
			// aapt resource value: 0x7f08004b
			public const int f_262 = 2131230795;
			
			// aapt resource value: 0x7f08004c
			public const int f_263 = 2131230796;
			
			// aapt resource value: 0x7f08004d
			public const int f_264 = 2131230797;
			
			// aapt resource value: 0x7f08004e
			public const int f_265 = 2131230798;
			
			// aapt resource value: 0x7f08004f
			public const int f_266 = 2131230799;
			
			// aapt resource value: 0x7f080050
			public const int f_267 = 2131230800;
			
			// aapt resource value: 0x7f080051
			public const int f_268 = 2131230801;
			
			// aapt resource value: 0x7f080052
			public const int f_269 = 2131230802;
			
			// aapt resource value: 0x7f080053
			public const int f_27 = 2131230803;
			
			// aapt resource value: 0x7f080054
			public const int f_290 = 2131230804;
			
			// aapt resource value: 0x7f080055
			public const int f_291 = 2131230805;
			
			// aapt resource value: 0x7f080056
			public const int f_297 = 2131230806;
			
			// aapt resource value: 0x7f080057
			public const int f_298 = 2131230807;
			
			// aapt resource value: 0x7f080058
			public const int f_299 = 2131230808;
			
			// aapt resource value: 0x7f080059
			public const int f_30 = 2131230809;
			
			// aapt resource value: 0x7f08005a
			public const int f_31 = 2131230810;
			
			// aapt resource value: 0x7f08005b
			public const int f_32 = 2131230811;
			
			// aapt resource value: 0x7f08005c
			public const int f_33 = 2131230812;
			
			// aapt resource value: 0x7f08005d
			public const int f_34 = 2131230813;
			
			// aapt resource value: 0x7f08005e
			public const int f_350 = 2131230814;
			
			// aapt resource value: 0x7f08005f
			public const int f_351 = 2131230815;
			
			// aapt resource value: 0x7f080060
			public const int f_352 = 2131230816;
			
			// aapt resource value: 0x7f080061
			public const int f_353 = 2131230817;
			
			// aapt resource value: 0x7f080062
			public const int f_354 = 2131230818;
			
			// aapt resource value: 0x7f080063
			public const int f_355 = 2131230819;
			
			// aapt resource value: 0x7f080064
			public const int f_356 = 2131230820;
			
			// aapt resource value: 0x7f080065
			public const int f_357 = 2131230821;
			
			// aapt resource value: 0x7f080066
			public const int f_358 = 2131230822;
			
			// aapt resource value: 0x7f080067
			public const int f_359 = 2131230823;
			
			// aapt resource value: 0x7f080068
			public const int f_36 = 2131230824;
			
			// aapt resource value: 0x7f080069
			public const int f_370 = 2131230825;
			
			// aapt resource value: 0x7f08006a
			public const int f_371 = 2131230826;
			
			// aapt resource value: 0x7f08006b
			public const int f_372 = 2131230827;
			
			// aapt resource value: 0x7f08006c
			public const int f_373 = 2131230828;
			
			// aapt resource value: 0x7f08006d
			public const int f_374 = 2131230829;
			
			// aapt resource value: 0x7f08006e
			public const int f_375 = 2131230830;
			
			// aapt resource value: 0x7f08006f
			public const int f_376 = 2131230831;
			
			// aapt resource value: 0x7f080070
			public const int f_377 = 2131230832;
			
			// aapt resource value: 0x7f080071
			public const int f_378 = 2131230833;
			
			// aapt resource value: 0x7f080072
			public const int f_380 = 2131230834;
			
			// aapt resource value: 0x7f080073
			public const int f_381 = 2131230835;
			
			// aapt resource value: 0x7f080074
			public const int f_382 = 2131230836;
			
			// aapt resource value: 0x7f080075
			public const int f_383 = 2131230837;
			
			// aapt resource value: 0x7f080076
			public const int f_385 = 2131230838;
			
			// aapt resource value: 0x7f080077
			public const int f_386 = 2131230839;
			
			// aapt resource value: 0x7f080078
			public const int f_387 = 2131230840;
			
			// aapt resource value: 0x7f080079
			public const int f_389 = 2131230841;
			
			// aapt resource value: 0x7f08007a
			public const int f_39 = 2131230842;
			
			// aapt resource value: 0x7f08007b
			public const int f_40 = 2131230843;
			
			// aapt resource value: 0x7f08007c
			public const int f_41 = 2131230844;
			
			// aapt resource value: 0x7f08007d
			public const int f_420 = 2131230845;
			
			// aapt resource value: 0x7f08007e
			public const int f_421 = 2131230846;
			
			// aapt resource value: 0x7f08007f
			public const int f_423 = 2131230847;
			
			// aapt resource value: 0x7f080080
			public const int f_43 = 2131230848;
			
			// aapt resource value: 0x7f080081
			public const int f_44 = 2131230849;
			
			// aapt resource value: 0x7f080082
			public const int f_45 = 2131230850;
			
			// aapt resource value: 0x7f080083
			public const int f_46 = 2131230851;
			
			// aapt resource value: 0x7f080084
			public const int f_47 = 2131230852;
			
			// aapt resource value: 0x7f080085
			public const int f_48 = 2131230853;
			
			// aapt resource value: 0x7f080086
			public const int f_49 = 2131230854;
			
			// aapt resource value: 0x7f080087
			public const int f_500 = 2131230855;
			
			// aapt resource value: 0x7f080088
			public const int f_501 = 2131230856;
			
			// aapt resource value: 0x7f080089
			public const int f_502 = 2131230857;
			
			// aapt resource value: 0x7f08008a
			public const int f_503 = 2131230858;
			
			// aapt resource value: 0x7f08008b
			public const int f_504 = 2131230859;
			
			// aapt resource value: 0x7f08008c
			public const int f_505 = 2131230860;
			
			// aapt resource value: 0x7f08008d
			public const int f_506 = 2131230861;
			
			// aapt resource value: 0x7f08008e
			public const int f_507 = 2131230862;
			
			// aapt resource value: 0x7f08008f
			public const int f_508 = 2131230863;
			
			// aapt resource value: 0x7f080090
			public const int f_509 = 2131230864;
			
			// aapt resource value: 0x7f080091
			public const int f_51 = 2131230865;
			
			// aapt resource value: 0x7f080092
			public const int f_52 = 2131230866;
			
			// aapt resource value: 0x7f080093
			public const int f_53 = 2131230867;
			
			// aapt resource value: 0x7f080094
			public const int f_54 = 2131230868;
			
			// aapt resource value: 0x7f080095
			public const int f_55 = 2131230869;
			
			// aapt resource value: 0x7f080096
			public const int f_56 = 2131230870;
			
			// aapt resource value: 0x7f080097
			public const int f_57 = 2131230871;
			
			// aapt resource value: 0x7f080098
			public const int f_58 = 2131230872;
			
			// aapt resource value: 0x7f080099
			public const int f_590 = 2131230873;
			
			// aapt resource value: 0x7f08009a
			public const int f_591 = 2131230874;
			
			// aapt resource value: 0x7f08009b
			public const int f_592 = 2131230875;
			
			// aapt resource value: 0x7f08009c
			public const int f_593 = 2131230876;
			
			// aapt resource value: 0x7f08009d
			public const int f_594 = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int f_595 = 2131230878;
			
			// aapt resource value: 0x7f08009f
			public const int f_596 = 2131230879;
			
			// aapt resource value: 0x7f0800a0
			public const int f_597 = 2131230880;
			
			// aapt resource value: 0x7f0800a1
			public const int f_598 = 2131230881;
			
			// aapt resource value: 0x7f0800a2
			public const int f_599 = 2131230882;
			
			// aapt resource value: 0x7f0800a3
			public const int f_60 = 2131230883;
			
			// aapt resource value: 0x7f0800a4
			public const int f_61 = 2131230884;
			
			// aapt resource value: 0x7f0800a5
			public const int f_62 = 2131230885;
			
			// aapt resource value: 0x7f0800a6
			public const int f_63 = 2131230886;
			
			// aapt resource value: 0x7f0800a7
			public const int f_64 = 2131230887;
			
			// aapt resource value: 0x7f0800a8
			public const int f_65 = 2131230888;
			
			// aapt resource value: 0x7f0800a9
			public const int f_66 = 2131230889;
			
			// aapt resource value: 0x7f0800aa
			public const int f_670 = 2131230890;
			
			// aapt resource value: 0x7f0800ab
			public const int f_673 = 2131230891;
			
			// aapt resource value: 0x7f0800ac
			public const int f_674 = 2131230892;
			
			// aapt resource value: 0x7f0800ad
			public const int f_675 = 2131230893;
			
			// aapt resource value: 0x7f0800ae
			public const int f_676 = 2131230894;
			
			// aapt resource value: 0x7f0800af
			public const int f_677 = 2131230895;
			
			// aapt resource value: 0x7f0800b0
			public const int f_678 = 2131230896;
			
			// aapt resource value: 0x7f0800b1
			public const int f_679 = 2131230897;
			
			// aapt resource value: 0x7f0800b2
			public const int f_680 = 2131230898;
			
			// aapt resource value: 0x7f0800b3
			public const int f_681 = 2131230899;
			
			// aapt resource value: 0x7f0800b4
			public const int f_682 = 2131230900;
			
			// aapt resource value: 0x7f0800b5
			public const int f_683 = 2131230901;
			
			// aapt resource value: 0x7f0800b6
			public const int f_685 = 2131230902;
			
			// aapt resource value: 0x7f0800b7
			public const int f_686 = 2131230903;
			
			// aapt resource value: 0x7f0800b8
			public const int f_687 = 2131230904;
			
			// aapt resource value: 0x7f0800b9
			public const int f_688 = 2131230905;
			
			// aapt resource value: 0x7f0800ba
			public const int f_689 = 2131230906;
			
			// aapt resource value: 0x7f0800bb
			public const int f_690 = 2131230907;
			
			// aapt resource value: 0x7f0800bc
			public const int f_691 = 2131230908;
			
			// aapt resource value: 0x7f0800bd
			public const int f_692 = 2131230909;
			
			// aapt resource value: 0x7f0800be
			public const int f_7 = 2131230910;
			
			// aapt resource value: 0x7f0800bf
			public const int f_81 = 2131230911;
			
			// aapt resource value: 0x7f0800c0
			public const int f_82 = 2131230912;
			
			// aapt resource value: 0x7f0800c1
			public const int f_84 = 2131230913;
			
			// aapt resource value: 0x7f0800c2
			public const int f_850 = 2131230914;
			
			// aapt resource value: 0x7f0800c3
			public const int f_852 = 2131230915;
			
			// aapt resource value: 0x7f0800c4
			public const int f_853 = 2131230916;
			
			// aapt resource value: 0x7f0800c5
			public const int f_855 = 2131230917;
			
			// aapt resource value: 0x7f0800c6
			public const int f_856 = 2131230918;
			
			// aapt resource value: 0x7f0800c7
			public const int f_86 = 2131230919;
			
			// aapt resource value: 0x7f0800c8
			public const int f_880 = 2131230920;
			
			// aapt resource value: 0x7f0800c9
			public const int f_886 = 2131230921;
			
			// aapt resource value: 0x7f0800ca
			public const int f_90 = 2131230922;
			
			// aapt resource value: 0x7f0800cb
			public const int f_91 = 2131230923;
			
			// aapt resource value: 0x7f0800cc
			public const int f_92 = 2131230924;
			
			// aapt resource value: 0x7f0800cd
			public const int f_93 = 2131230925;
			
			// aapt resource value: 0x7f0800ce
			public const int f_94 = 2131230926;
			
			// aapt resource value: 0x7f0800cf
			public const int f_95 = 2131230927;
			
			// aapt resource value: 0x7f0800d0
			public const int f_960 = 2131230928;
			
			// aapt resource value: 0x7f0800d1
			public const int f_961 = 2131230929;
			
			// aapt resource value: 0x7f0800d2
			public const int f_962 = 2131230930;
			
			// aapt resource value: 0x7f0800d3
			public const int f_963 = 2131230931;
			
			// aapt resource value: 0x7f0800d4
			public const int f_964 = 2131230932;
			
			// aapt resource value: 0x7f0800d5
			public const int f_965 = 2131230933;
			
			// aapt resource value: 0x7f0800d6
			public const int f_966 = 2131230934;
			
			// aapt resource value: 0x7f0800d7
			public const int f_967 = 2131230935;
			
			// aapt resource value: 0x7f0800d8
			public const int f_968 = 2131230936;
			
			// aapt resource value: 0x7f0800d9
			public const int f_970 = 2131230937;
			
			// aapt resource value: 0x7f0800da
			public const int f_971 = 2131230938;
			
			// aapt resource value: 0x7f0800db
			public const int f_972 = 2131230939;
			
			// aapt resource value: 0x7f0800dc
			public const int f_973 = 2131230940;
			
			// aapt resource value: 0x7f0800dd
			public const int f_974 = 2131230941;
			
			// aapt resource value: 0x7f0800de
			public const int f_975 = 2131230942;
			
			// aapt resource value: 0x7f0800df
			public const int f_976 = 2131230943;
			
			// aapt resource value: 0x7f0800e0
			public const int f_977 = 2131230944;
			
			// aapt resource value: 0x7f0800e1
			public const int f_98 = 2131230945;
			
			// aapt resource value: 0x7f0800e2
			public const int f_992 = 2131230946;
			
			// aapt resource value: 0x7f0800e3
			public const int f_993 = 2131230947;
			
			// aapt resource value: 0x7f0800e4
			public const int f_994 = 2131230948;
			
			// aapt resource value: 0x7f0800e5
			public const int f_995 = 2131230949;
			
			// aapt resource value: 0x7f0800e6
			public const int f_996 = 2131230950;
			
			// aapt resource value: 0x7f0800e7
			public const int f_998 = 2131230951;
			
			// aapt resource value: 0x7f0800e8
			public const int location = 2131230952;
			
			// aapt resource value: 0x7f0800e9
			public const int logo_white = 2131230953;
			
			// aapt resource value: 0x7f0800ea
			public const int phone = 2131230954;
			
			// aapt resource value: 0x7f0800eb
			public const int share = 2131230955;
			
			// aapt resource value: 0x7f0800ec
			public const int site = 2131230956;
			
			// aapt resource value: 0x7f0800ed
			public const int tab_card = 2131230957;
			
			// aapt resource value: 0x7f0800ee
			public const int tab_home = 2131230958;
			
			// aapt resource value: 0x7f0800ef
			public const int tab_notifications = 2131230959;
			
			// aapt resource value: 0x7f0800f0
			public const int tab_profile = 2131230960;
			
			// aapt resource value: 0x7f0800f1
			public const int tab_restaurants = 2131230961;
			
			// aapt resource value: 0x7f0800f2
			public const int tick = 2131230962;
			
			// aapt resource value: 0x7f0800f3
			public const int whatsapp = 2131230963;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}
		
		public partial class Layout
		{
			// aapt resource value: 0x7f0c0000
			public const int Tabbar = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int Toolbar = 2131492865;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}
		
		public partial class Mipmap
		{
			// aapt resource value: 0x7f0d0000
			public const int launcher_foreground = 2131558400;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Mipmap()
			{
			}
		}
		
		public partial class Style {
			// aapt resource value: 0x7f120000
			public const int MainTheme = 2131886080;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Style() {
			}
		}
		
		public partial class Styleable
		{
			private Styleable()
			{
			}
		}

		public partial class Xml
		{
			// aapt resource value: 0x7f130000
			public const int image_share_filepaths = 2131951616;
			
			// aapt resource value: 0x7f130001
			public const int xamarin_essentials_fileprovider_file_paths = 2131951617;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591

/*
 * Builds a Mahalanobis-Taguchi unit space from reference samples and scores new observations
 * against it. MT_Method_Class_Init creates one empty SampleData per item, and a SampleDataSet
 * overload fills each one with its mean, population standard deviation and normalized values,
 * either computed from raw values or restored from stored ones. MakeCorrelation turns those
 * normalized values into a correlation matrix and keeps its LU-based inverse, and GetMDValue then
 * normalizes a new observation and returns z^T·R⁻¹·z divided by the item count. For per-item
 * diagnosis, MakeDiagnosisItems builds a two-item model for every item pair, and ItemDiagnosis
 * combines each item's squared normalized value with its pair MD values. The calls must come in
 * that order: Init, SampleDataSet for every item, MakeCorrelation, then GetMDValue, and
 * MakeDiagnosisItems before ItemDiagnosis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

//0. MT Method 클래스

//3. 쓰레드
//3-1. 기본적으로 Parallel For 구조 사용

//3-1. 평균 = Average : 해당 항목에 샘플들의 평균
//3-2. 편차(표준편차) = Standard : 해당 항목에 샘플들의 편차 : 모집단 표준편차
//3-3. 정규화 값 리스트 : 샘플의 (샘플값- 평균) / 편차

//4. MT 원리
//4-1. 마할라노비스 거리
//4-1-1. 마쉬한 변수 측정값 벡터 X, 해당 표본 집단 평균 벡터 u, 공분산 행렬을 S : 거리 D 또는 "마할라노비스 거리"
//4-1-2. D = (X-u)^T * S^-1 * (X-u) : 공분산 행렬의 역행렬 S^-1
//4-1-3. 이 원리를 적용해 평균과 관련한 변수를 최대한 제거(MT에서는 정규화를 통해 제거)한다
//4-1-4. D = X^T * S^-1 * X : 정규화 값 * 공분산 행렬의 역행렬 * 정규화 값 으로 단순화 된다.
//4-1-5. MD 값 = D / 항목 수

//6. MT 진단
//6-1. 해당 항목의 진단 : 해당 항목의 정규화 값 제곱과 해당 항목을 포함한 2항목 MD 값들의 조화평균

namespace MPS08B_Application
{
    /// <summary>
    /// Stored with XmlSerializer: public fields such as sampleDatas and ItemNum are written, while
    /// the members marked XmlIgnore and the readonly tables are not part of the XML.
    /// </summary>
    public class MT_Method_Class
    {
        /// <summary>
        /// Threshold table indexed by item count minus one: MT_Method_Class_Init copies entry items
        /// - 1 into Significance_5percent, so a 1-item model gets the first value, 3.84, and a
        /// 2-item model the second, 2.996. The values fall as the index grows.
        /// </summary>
        public readonly double[] Const_Significance_5percent = new double[] { 3.841458821, 2.995732274, 2.604909301, 2.371932259, 2.214099539, 2.098597874, 2.009591493, 1.938414132, 1.879886401, 1.830703805, 1.78864887, 1.752172485, 1.720156346, 1.691770807, 1.666386009, 1.643514225, 1.622771273, 1.603849968, 1.586501432, 1.570521642, 1.555741588, 1.542019931, 1.529237462, 1.517292854, 1.506099365, 1.495582256, 1.485676743, 1.476326363, 1.467481648, 1.459099061, 1.451140106, 1.44357061, 1.436360119, 1.429481393, 1.422909988, 1.416623893, 1.410603236, 1.404830016, 1.399287891, 1.393961982, 1.388838711, 1.383905659, 1.379151442, 1.374565604, 1.370138519, 1.365861313, 1.361725787, 1.357724352, 1.353849977, 1.350096131, 1.346456743, 1.34292616, 1.33949911, 1.33617067, 1.332936237, 1.329791503, 1.326732429, 1.323755227, 1.320856336, 1.318032408, 1.315280293, 1.312597019, 1.309979786, 1.307425949, 1.304933008, 1.302498598, 1.300120481, 1.297796536, 1.295524752, 1.29330322, 1.291130129, 1.289003755, 1.28692246, 1.284884685, 1.282888943, 1.280933821, 1.279017967, 1.277140094, 1.275298971, 1.273493425, 1.27172233, 1.269984613, 1.268279245, 1.266605241, 1.264961658, 1.263347593, 1.261762176, 1.260204578, 1.258673997, 1.257169668, 1.255690854, 1.254236845, 1.25280696, 1.251400544, 1.250016966, 1.248655618, 1.247315914, 1.245997292, 1.244699207, 1.243421134, 1.242162568, 1.240923021, 1.239702022, 1.238499115, 1.23731386, 1.236145833, 1.234994622, 1.233859831, 1.232741074, 1.231637981, 1.230550191, 1.229477356, 1.228419138, 1.22737521, 1.226345255, 1.225328966, 1.224326045, 1.223336204, 1.222359162, 1.221394647, 1.220442395, 1.21950215, 1.218573664, 1.217656694, 1.216751006, 1.215856371, 1.214972568, 1.214099382, 1.213236602, 1.212384024, 1.211541451, 1.210708688, 1.209885549, 1.20907185, 1.208267413, 1.207472065, 1.206685637, 1.205907963, 1.205138885, 1.204378245, 1.203625891, 1.202881674, 1.20214545, 1.201417077, 1.200696418, 1.199983337, 1.199277705, 1.198579392, 1.197888273, 1.197204228, 1.196527135, 1.19585688, 1.195193348, 1.194536428, 1.193886011, 1.193241992, 1.192604267, 1.191972735, 1.191347296, 1.190727853, 1.190114313, 1.189506581, 1.188904568, 1.188308185, 1.187717345, 1.187131963, 1.186551957, 1.185977244, 1.185407745, 1.184843382, 1.184284078, 1.18372976, 1.183180353, 1.182635786, 1.182095989, 1.181560892, 1.181030429, 1.180504532, 1.179983138, 1.179466182, 1.178953602, 1.178445338, 1.177941329, 1.177441516, 1.176945842, 1.176454251, 1.175966686, 1.175483094, 1.17500342, 1.174527613, 1.174055622, 1.173587395, 1.173122883, 1.172662037, 1.17220481, 1.171751155, 1.171301026, 1.170854377, 1.170411165, 1.169971344, 1.169534874, 1.169101711, 1.168671814, 1.168245142, 1.167821656, 1.167401316, 1.166984084, 1.166569921, 1.166158791, 1.165750657, 1.165345482, 1.164943232, 1.16454387, 1.164147364, 1.16375368, 1.163362784, 1.162974643, 1.162589226, 1.162206501, 1.161826436, 1.161449002, 1.161074169, 1.160701906, 1.160332185, 1.159964976, 1.159600252, 1.159237986, 1.158878148, 1.158520714, 1.158165655, 1.157812947, 1.157462562, 1.157114477, 1.156768666, 1.156425105, 1.156083769, 1.155744634, 1.155407677, 1.155072876, 1.154740206, 1.154409647, 1.154081175, 1.153754768, 1.153430406, 1.153108068, 1.152787731, 1.152469377, 1.152152984, 1.151838532, 1.151526002, 1.151215375, 1.150906631, 1.150599751, 1.150294717, 1.14999151, 1.149690113, 1.149390507, 1.149092675, 1.1487966, 1.148502263, 1.14820965, 1.147918742, 1.147629523, 1.147341978, 1.14705609, 1.146771843, 1.146489221, 1.14620821, 1.145928795, 1.145650959, 1.145374689, 1.14509997, 1.144826787, 1.144555127, 1.144284974, 1.144016316, 1.143749139, 1.143483429, 1.143219173, 1.142956357, 1.142694969, 1.142434996, 1.142176425, 1.141919244, 1.14166344, 1.141409001, 1.141155916, 1.140904171, 1.140653756, 1.140404659, 1.140156868, 1.139910372, 1.13966516, 1.13942122, 1.139178542, 1.138937116, 1.138696929, 1.138457973, 1.138220235, 1.137983707, 1.137748378, 1.137514237, 1.137281275, 1.137049483, 1.13681885, 1.136589366, 1.136361023, 1.13613381, 1.13590772, 1.135682741, 1.135458867, 1.135236086, 1.135014391, 1.134793773, 1.134574223, 1.134355733, 1.134138294, 1.133921898, 1.133706536, 1.1334922, 1.133278883, 1.133066576, 1.132855271, 1.13264496, 1.132435637, 1.132227292, 1.132019919, 1.13181351, 1.131608057, 1.131403553, 1.131199992, 1.130997365, 1.130795666, 1.130594887, 1.130395022, 1.130196064, 1.129998006, 1.129800841, 1.129604562, 1.129409164, 1.129214639, 1.129020981, 1.128828183, 1.12863624, 1.128445145, 1.128254891, 1.128065473, 1.127876884, 1.127689119, 1.127502172, 1.127316036, 1.127130706, 1.126946176, 1.126762441, 1.126579494, 1.12639733, 1.126215944, 1.12603533, 1.125855482, 1.125676395, 1.125498065, 1.125320484, 1.12514365, 1.124967555, 1.124792195, 1.124617566, 1.124443661, 1.124270476, 1.124098006, 1.123926246, 1.123755191, 1.123584837, 1.123415179, 1.123246211, 1.12307793, 1.122910331, 1.122743408, 1.122577159, 1.122411577, 1.122246659, 1.122082401, 1.121918797, 1.121755844, 1.121593537, 1.121431872, 1.121270845, 1.121110451, 1.120950687, 1.120791549, 1.120633032, 1.120475132, 1.120317846, 1.120161169, 1.120005097, 1.119849627, 1.119694755, 1.119540477, 1.11938679, 1.119233688, 1.11908117, 1.11892923, 1.118777866, 1.118627074, 1.11847685, 1.11832719, 1.118178092, 1.118029552, 1.117881565, 1.11773413, 1.117587242, 1.117440898, 1.117295095, 1.117149829, 1.117005097, 1.116860896, 1.116717223, 1.116574074, 1.116431446, 1.116289337, 1.116147742, 1.116006659, 1.115866086, 1.115726017, 1.115586452, 1.115447387, 1.115308818, 1.115170743, 1.115033159, 1.114896064, 1.114759453, 1.114623325, 1.114487676, 1.114352504, 1.114217806, 1.114083579, 1.113949821, 1.113816528, 1.113683698, 1.113551329, 1.113419418, 1.113287961, 1.113156957, 1.113026403, 1.112896297, 1.112766635, 1.112637416, 1.112508636, 1.112380294, 1.112252386, 1.112124912, 1.111997867, 1.111871249, 1.111745057, 1.111619288, 1.111493939, 1.111369008, 1.111244493, 1.111120392, 1.110996702, 1.110873421, 1.110750547, 1.110628077, 1.11050601, 1.110384343, 1.110263074, 1.1101422, 1.110021721, 1.109901632, 1.109781934, 1.109662622, 1.109543696, 1.109425153, 1.109306992, 1.109189209, 1.109071803, 1.108954773, 1.108838116, 1.10872183, 1.108605913, 1.108490363, 1.108375178, 1.108260357, 1.108145898, 1.108031798, 1.107918056, 1.107804669, 1.107691637, 1.107578957, 1.107466627, 1.107354646, 1.107243012, 1.107131723, 1.107020776, 1.106910172, 1.106799907, 1.10668998, 1.106580389, 1.106471133, 1.10636221, 1.106253618, 1.106145355, 1.106037421, 1.105929812, 1.105822529, 1.105715568, 1.105608928, 1.105502608, 1.105396607, 1.105290922, 1.105185552, 1.105080495, 1.104975751 };
        /// <summary>
        /// Same indexing as the 5 percent table; each entry is larger than the 5 percent entry at
        /// the same index, e.g. 6.63 against 3.84 for one item.
        /// </summary>
        public readonly double[] Const_Significance_1percent = new double[] { 6.634896601, 4.605170186, 3.781622243, 3.319176034, 3.017254494, 2.801982305, 2.639329558, 2.511279379, 2.407332704, 2.320925116, 2.247724574, 2.184747275, 2.129865355, 2.081516981, 2.038527611, 1.999995432, 1.965215506, 1.933628096, 1.904782586, 1.878311739, 1.853912985, 1.831334565, 1.810365136, 1.790825839, 1.772564196, 1.755449333, 1.739368227, 1.724222706, 1.709927051, 1.696406044, 1.683593382, 1.67143037, 1.659864841, 1.648850257, 1.638344955, 1.628311514, 1.618716217, 1.609528599, 1.600721052, 1.592268494, 1.584148081, 1.576338959, 1.568822045, 1.56157984, 1.554596268, 1.547856527, 1.541346965, 1.535054969, 1.528968863, 1.523077825, 1.517371804, 1.511841456, 1.506478078, 1.501273554, 1.496220306, 1.491311249, 1.486539749, 1.48189959, 1.477384939, 1.472990315, 1.468710565, 1.464540839, 1.460476565, 1.456513432, 1.452647369, 1.44887453, 1.445191277, 1.441594166, 1.438079934, 1.434645489, 1.431287895, 1.428004364, 1.424792248, 1.421649027, 1.418572306, 1.4155598, 1.412609334, 1.409718835, 1.406886322, 1.404109907, 1.401387784, 1.398718228, 1.396099589, 1.393530289, 1.391008815, 1.38853372, 1.386103615, 1.383717171, 1.38137311, 1.379070208, 1.376807287, 1.374583217, 1.372396913, 1.370247329, 1.36813346, 1.36605434, 1.364009038, 1.361996656, 1.360016332, 1.358067232, 1.356148553, 1.354259521, 1.352399389, 1.350567435, 1.348762962, 1.346985299, 1.345233793, 1.343507819, 1.341806766, 1.340130049, 1.338477098, 1.336847363, 1.335240312, 1.333655428, 1.332092212, 1.330550179, 1.329028862, 1.327527804, 1.326046564, 1.324584716, 1.323141843, 1.321717543, 1.320311425, 1.318923109, 1.317552227, 1.316198419, 1.31486134, 1.313540649, 1.312236019, 1.310947129, 1.309673669, 1.308415336, 1.307171837, 1.305942884, 1.3047282, 1.303527513, 1.302340558, 1.301167079, 1.300006825, 1.298859551, 1.29772502, 1.296603, 1.295493265, 1.294395594, 1.293309772, 1.29223559, 1.291172843, 1.290121332, 1.289080862, 1.288051243, 1.287032288, 1.286023818, 1.285025655, 1.284037626, 1.283059563, 1.282091301, 1.281132678, 1.280183538, 1.279243726, 1.278313091, 1.277391488, 1.276478771, 1.275574801, 1.274679439, 1.273792552, 1.272914007, 1.272043676, 1.271181433, 1.270327154, 1.269480719, 1.268642008, 1.267810908, 1.266987303, 1.266171084, 1.26536214, 1.264560367, 1.263765659, 1.262977914, 1.262197032, 1.261422915, 1.260655466, 1.259894591, 1.259140198, 1.258392195, 1.257650494, 1.256915008, 1.256185651, 1.255462338, 1.254744989, 1.254033521, 1.253327856, 1.252627916, 1.251933624, 1.251244906, 1.250561688, 1.249883898, 1.249211464, 1.248544318, 1.247882391, 1.247225615, 1.246573925, 1.245927256, 1.245285545, 1.244648728, 1.244016745, 1.243389536, 1.24276704, 1.242149199, 1.241535957, 1.240927257, 1.240323043, 1.239723262, 1.239127859, 1.238536783, 1.237949981, 1.237367402, 1.236788997, 1.236214717, 1.235644512, 1.235078335, 1.23451614, 1.23395788, 1.233403511, 1.232852986, 1.232306263, 1.231763299, 1.23122405, 1.230688475, 1.230156533, 1.229628183, 1.229103385, 1.2285821, 1.228064289, 1.227549914, 1.227038937, 1.226531322, 1.226027032, 1.225526031, 1.225028284, 1.224533756, 1.224042413, 1.22355422, 1.223069146, 1.222587156, 1.222108219, 1.221632302, 1.221159375, 1.220689407, 1.220222366, 1.219758223, 1.219296948, 1.218838513, 1.218382887, 1.217930044, 1.217479954, 1.21703259, 1.216587926, 1.216145934, 1.215706587, 1.21526986, 1.214835728, 1.214404163, 1.213975142, 1.21354864, 1.213124632, 1.212703095, 1.212284004, 1.211867337, 1.211453069, 1.211041179, 1.210631644, 1.210224441, 1.209819549, 1.209416946, 1.209016611, 1.208618522, 1.20822266, 1.207829003, 1.207437531, 1.207048224, 1.206661063, 1.206276027, 1.205893098, 1.205512257, 1.205133485, 1.204756763, 1.204382073, 1.204009397, 1.203638717, 1.203270015, 1.202903275, 1.202538478, 1.202175608, 1.201814649, 1.201455582, 1.201098393, 1.200743065, 1.200389582, 1.200037927, 1.199688087, 1.199340044, 1.198993784, 1.198649292, 1.198306553, 1.197965551, 1.197626274, 1.197288706, 1.196952832, 1.19661864, 1.196286115, 1.195955243, 1.195626011, 1.195298405, 1.194972412, 1.19464802, 1.194325214, 1.194003983, 1.193684314, 1.193366193, 1.193049609, 1.192734549, 1.192421002, 1.192108955, 1.191798397, 1.191489315, 1.191181699, 1.190875536, 1.190570815, 1.190267526, 1.189965656, 1.189665196, 1.189366134, 1.189068459, 1.188772162, 1.18847723, 1.188183654, 1.187891425, 1.18760053, 1.187310961, 1.187022707, 1.186735759, 1.186450107, 1.18616574, 1.18588265, 1.185600828, 1.185320263, 1.185040946, 1.184762869, 1.184486022, 1.184210396, 1.183935983, 1.183662772, 1.183390757, 1.183119928, 1.182850277, 1.182581794, 1.182314473, 1.182048304, 1.181783279, 1.181519391, 1.18125663, 1.18099499, 1.180734462, 1.180475038, 1.180216712, 1.179959474, 1.179703318, 1.179448235, 1.17919422, 1.178941263, 1.178689358, 1.178438498, 1.178188676, 1.177939884, 1.177692115, 1.177445363, 1.17719962, 1.17695488, 1.176711136, 1.176468381, 1.176226608, 1.175985812, 1.175745986, 1.175507122, 1.175269215, 1.175032259, 1.174796246, 1.174561172, 1.174327029, 1.174093812, 1.173861514, 1.17363013, 1.173399654, 1.173170079, 1.172941401, 1.172713612, 1.172486708, 1.172260683, 1.172035531, 1.171811246, 1.171587823, 1.171365257, 1.171143542, 1.170922673, 1.170702644, 1.170483451, 1.170265087, 1.170047548, 1.169830829, 1.169614923, 1.169399828, 1.169185537, 1.168972045, 1.168759347, 1.168547439, 1.168336316, 1.168125973, 1.167916405, 1.167707608, 1.167499576, 1.167292305, 1.167085791, 1.166880029, 1.166675014, 1.166470743, 1.166267209, 1.16606441, 1.165862341, 1.165660996, 1.165460373, 1.165260467, 1.165061273, 1.164862788, 1.164665007, 1.164467926, 1.16427154, 1.164075847, 1.163880842, 1.16368652, 1.163492878, 1.163299913, 1.163107619, 1.162915994, 1.162725033, 1.162534732, 1.162345088, 1.162156098, 1.161967756, 1.16178006, 1.161593007, 1.161406591, 1.16122081, 1.161035661, 1.160851139, 1.160667241, 1.160483963, 1.160301303, 1.160119257, 1.15993782, 1.159756991, 1.159576765, 1.15939714, 1.159218111, 1.159039676, 1.158861831, 1.158684574, 1.1585079, 1.158331807, 1.158156292, 1.157981351, 1.157806981, 1.15763318, 1.157459944, 1.15728727, 1.157115156, 1.156943597, 1.156772592, 1.156602137, 1.156432229, 1.156262865, 1.156094043, 1.15592576, 1.155758012, 1.155590798, 1.155424114, 1.155257957, 1.155092324, 1.154927214, 1.154762622, 1.154598548, 1.154434987, 1.154271937, 1.154109395, 1.15394736, 1.153785827, 1.153624796, 1.153464262, 1.153304224, 1.153144679, 1.152985625, 1.152827059, 1.152668978, 1.15251138, 1.152354263, 1.152197624, 1.152041461, 1.151885771, 1.151730552, 1.151575802, 1.151421519, 1.151267699, 1.151114341 };

        // A stored unit space keeps the samples only: MakeCorrelation and MakeDiagnosisItems
        // make these two again.
        [XmlIgnore]
        public double[][] CorrelationInverse;
        /// <summary>
        /// Number of items, i.e. columns of a sample. It sizes the correlation matrix and every
        /// per-item loop, and it is the exact length GetMDValue requires.
        /// </summary>
        public int ItemNum = 0;
        /// <summary>
        /// Both thresholds are set only by MT_Method_Class_Init from the tables above; nothing in
        /// this class compares an MD value with them.
        /// </summary>
        public double Significance_5percent = 0;
        public double Significance_1percent = 0;

        /// <summary>
        /// Item-major storage: index i holds item i's statistics and its normalized value for every
        /// sample, so sample k of the unit space is read across all entries at Normalize[k].
        /// </summary>
        public List<SampleData> sampleDatas;
        /// <summary>
        /// Must run before any SampleDataSet call, because it creates the list those calls index
        /// into. Calling it again replaces the list with fresh empty entries.
        /// </summary>
        public void MT_Method_Class_Init(int items)
        {
            this.sampleDatas = new List<SampleData>();
            this.ItemNum = items;
            for (int i = 0; i < items; i++)
            {
                this.sampleDatas.Add(new SampleData());
            }
            // items of 0 gives index -1, and an item count larger than the table gives an index
            // past its end; both throw IndexOutOfRangeException.
            this.Significance_5percent = this.Const_Significance_5percent[items - 1];
            this.Significance_1percent = this.Const_Significance_1percent[items - 1];
        }

        /// <summary>
        /// The new arrays start zero-filled, which the += accumulations in MakeCorrelation and
        /// MatrixInverseVerification rely on.
        /// </summary>
        private static double[][] MatrixCreate(int rows, int cols)
        {
            double[][] result = new double[rows][];
            for (int i = 0; i < rows; ++i)
                result[i] = new double[cols];
            return result;
        }

        /// <summary>
        /// num is the item index, 0 to ItemNum - 1, and sampleData holds that item's value from
        /// every reference sample.
        /// </summary>
        public void SampleDataSet(int num, double[] sampleData)
        {
            this.sampleDatas[num].SampleDataSet(sampleData);
        }
        /// <summary>
        /// Restores stored statistics as given; nothing checks that normalize agrees with average
        /// and deviation.
        /// </summary>
        public void SampleDataSet(int num, double average, double deviation, double[] normalize)
        {
            this.sampleDatas[num].SetProperty(average, deviation, normalize);
        }
        /// <summary>
        /// Takes the other object's Normalize list by reference (see SetProperty), so both objects
        /// then hold the same list.
        /// </summary>
        public void SampleDataSet(int num, SampleData sampleData)
        {
            this.sampleDatas[num].SetProperty(sampleData);
        }
        /// <summary>
        /// Statistics for one item across all reference samples: the mean, the population standard
        /// deviation and each sample's normalized value.
        /// </summary>
        public class SampleData
        {
            public double Average;
            public List<double> Normalize = new List<double>();
            public double StandardDeviation;

            public void SampleDataSet(double[] sampleData)
            {
                // Enumerable.Average throws InvalidOperationException on an empty array, so every
                // item needs at least one sample.
                this.Average = sampleData.Average();
                this.StandardDeviation = getStandardDeviation(sampleData);
                this.Normalize = new List<double>();

                // Example with values {1, 2, 3}: average 2, deviation 0.8165, Normalize {-1.2247,
                // 0, 1.2247}. A deviation of 0 turns every entry into NaN (0/0) or an infinity,
                // which MakeCorrelation rejects.
                for (int i = 0; i < sampleData.Count(); i++)
                {
                    this.Normalize.Add((sampleData[i] - this.Average) / this.StandardDeviation);
                }
            }

            public void SetProperty(double average, double deviation, double[] normalize)
            {
                this.Average = average;
                this.StandardDeviation = deviation;
                this.Normalize = new List<double>();
                this.Normalize.AddRange(normalize);
            }
            /// <summary>
            /// Normalize is a reference type, so this assignment shares the list rather than
            /// copying it. MakeDiagnosisItems uses this, so each pair model reads the parent's
            /// lists.
            /// </summary>
            public void SetProperty(SampleData sampleData)
            {
                this.Average = sampleData.Average;
                this.StandardDeviation = sampleData.StandardDeviation;
                this.Normalize = sampleData.Normalize;
            }

            /// <summary>
            /// Computes the population deviation as sqrt(mean of squares − square of mean),
            /// dividing by n rather than n − 1. For {1, 2, 3}: 14 / 3 − 4 = 0.6667, sqrt = 0.8165.
            /// </summary>
            private double getStandardDeviation(double[] doubleList)
            {
                double average = doubleList.Average();
                double sum = 0;
                foreach (double value in doubleList)
                {
                    sum += value * value;
                }

                // 모집단 표준편차
                return Math.Sqrt(sum / doubleList.Count() - (average * average));
            }
        }

        /// <summary>
        /// Returns false when any item has zero deviation or NaN normalized values, when the LU
        /// decomposition finds a singular matrix, or when the inverse times the matrix is not
        /// within 1e-5 of the identity.
        /// </summary>
        public bool MakeCorrelation()
        {
            foreach (SampleData sampleData in this.sampleDatas)
            {
                if (sampleData.StandardDeviation == 0)
                {
                    return false;
                }
                // List<double>.Contains compares with double.Equals, which treats NaN as equal to
                // NaN, so this finds NaN entries even though NaN == NaN is false.
                if (sampleData.Normalize.Contains(double.NaN))
                {
                    return false;
                }
            }

            // The sample count is taken from item 0, so every item must have the same number of
            // normalized values. With ItemNum of 0 this indexing throws.
            int sample_count = sampleDatas[0].Normalize.Count();

            double[][] Correlation = MatrixCreate(ItemNum, ItemNum);
            // Each parallel iteration writes only row i of Correlation and reads the shared lists,
            // so the rows are filled without overlapping writes.
            Parallel.For(0, ItemNum, i =>
            {
                for (int j = 0; j < ItemNum; j++)
                {
                    for (int k = 0; k < sample_count; k++)
                    {
                        // This is the mean of z_i·z_j over the samples. With the population
                        // deviation used in normalizing, each diagonal entry works out to 1 and
                        // each off-diagonal entry is the correlation of two items, so the matrix
                        // is symmetric.
                        Correlation[i][j] += sampleDatas[j].Normalize[k] * sampleDatas[i].Normalize[k] / (sample_count);
                    }
                }
            });

            // CorrelationInverse stays assigned even when the verification below returns false;
            // GetMDValue only checks it for null.
            CorrelationInverse = MatrixInverse(Correlation);
            if (CorrelationInverse == null)
            {
                return false;
            }

            return this.MatrixInverseVerification(Correlation, CorrelationInverse, ItemNum);
        }
        /// <summary>
        /// Entry [i][j] is the sum over k of matrix[j][k]·inverse[i][k]. Because the correlation
        /// matrix and its inverse are symmetric, this equals the ordinary product and should be the
        /// identity.
        /// </summary>
        private bool MatrixInverseVerification(double[][] matrix, double[][] inverse, int num)
        {
            double[][] mul = MatrixCreate(num, num);

            for (int i = 0; i < num; i++)
            {
                for (int j = 0; j < num; j++)
                {
                    for (int k = 0; k < num; k++)
                    {
                        mul[i][j] += matrix[j][k] * inverse[i][k];
                    }
                }
            }

            double[][] ident = MatrixIdentity(num);
            // The tolerance is absolute and is applied to every entry, diagonal and off-diagonal
            // alike.
            return MatrixAreEqual(mul, ident, 0.00001);
        }
        private static double[][] MatrixIdentity(int n)
        {
            double[][] result = MatrixCreate(n, n);
            for (int i = 0; i < n; ++i)
                result[i][i] = 1.0;
            return result;
        }
        /// <summary>
        /// Takes the row count from matrixA and the column count from matrixB, so both matrices are
        /// expected to have the same shape.
        /// </summary>
        private static bool MatrixAreEqual(double[][] matrixA, double[][] matrixB, double epsilon)
        {
            int rows = matrixA.Length;
            int cols = matrixB[0].Length;
            for (int i = 0; i < rows; ++i)
                for (int j = 0; j < cols; ++j)
                    if (Math.Abs(matrixA[i][j] - matrixB[i][j]) > epsilon)
                        return false;
            return true;
        }

        /// <summary>
        /// Returns false and leaves MD_Value at 0 when data does not hold one value per item or no
        /// inverse exists yet. Otherwise it returns true with the MD value in MD_Value.
        /// </summary>
        public bool GetMDValue(out double MD_Value, double[] data)
        {
            MD_Value = 0;

            if (data.Length != ItemNum)
            {
                return false;
            }

            if (CorrelationInverse == null)
            {
                return false;
            }

            double[] normalize_data = new double[ItemNum];
            // Normalizes with the unit space's mean and deviation, not with statistics of data
            // itself.
            Parallel.For(0, ItemNum, i =>
            {
                normalize_data[i] = (data[i] - sampleDatas[i].Average) / sampleDatas[i].StandardDeviation;
            });

            double[] value = new double[ItemNum];
            // value[i] = z_i · (row i of R⁻¹ · z), so the sum of value is the quadratic form
            // z^T·R⁻¹·z. Each iteration writes only its own value[i].
            Parallel.For(0, ItemNum, i =>
            {
                for (int j = 0; j < ItemNum; j++)
                {
                    value[i] += normalize_data[j] * CorrelationInverse[i][j];
                }
                value[i] *= normalize_data[i];
            });

            // Example with two items of correlation 0.5, whose inverse is [[1.333, −0.667],
            // [−0.667, 1.333]]: z = (1, 1) gives 1.333 / 2 = 0.667, while z = (1, −1) gives 4 / 2
            // = 2. Values that move against their usual correlation score higher.
            MD_Value = value.Sum() / ItemNum;

            return true;
        }

        /// <summary>
        /// Inverts column by column: it solves LU·x = P·e_i for each unit vector and stores x as
        /// column i. Returns null when MatrixDecompose reports a singular matrix.
        /// </summary>
        private static double[][] MatrixInverse(double[][] matrix)
        {
            int n = matrix.Length;
            // The copy only supplies an array of the right shape; every entry is overwritten by
            // the loop below.
            double[][] result = MatrixDuplicate(matrix);

            // The toggle output tracks the sign of the row permutation and is discarded here,
            // since only the inverse is needed.
            double[][] lum = MatrixDecompose(matrix, out int[] perm, out _);
            if (lum == null) return null;

            double[] b = new double[n];
            for (int i = 0; i < n; ++i)
            {
                // perm[j] is the original row now at position j, so setting b[j] to 1 where
                // perm[j] == i applies the pivoting row swaps to unit vector e_i.
                for (int j = 0; j < n; ++j)
                    if (i == perm[j])
                        b[j] = 1.0;
                    else
                        b[j] = 0.0;

                double[] x = HelperSolve(lum, b);
                for (int j = 0; j < n; ++j)
                    result[j][i] = x[j];
            }
            return result;
        }
        /// <summary>
        /// Doolittle LU decomposition with partial pivoting, done on a copy so the input is
        /// untouched. The result holds L below the diagonal, with its unit diagonal implied, and U
        /// on and above it. perm records the row order and toggle flips on each swap.
        /// </summary>
        private static double[][] MatrixDecompose(double[][] matrix, out int[] perm, out int toggle)
        {
            int n = matrix.Length;
            double[][] result = MatrixDuplicate(matrix);

            perm = new int[n];
            for (int i = 0; i < n; ++i) { perm[i] = i; }

            toggle = 1;

            for (int j = 0; j < n - 1; ++j)
            {
                // Picks the row with the largest absolute value in column j, at or below the
                // diagonal, as the pivot to limit rounding error.
                double colMax = Math.Abs(result[j][j]);
                int pRow = j;
                for (int i = j + 1; i < n; ++i)
                {
                    if (Math.Abs(result[i][j]) > colMax)
                    {
                        colMax = Math.Abs(result[i][j]);
                        pRow = i;
                    }
                }

                if (pRow != j)
                {
                    // Swaps whole row arrays by reference, which is cheaper than copying entries.
                    double[] rowPtr = result[pRow];
                    result[pRow] = result[j];
                    result[j] = rowPtr;

                    // swap perm elements
                    int tmp = perm[pRow];
                    perm[pRow] = perm[j];
                    perm[j] = tmp;

                    toggle = -toggle;
                }

                // A pivot this close to zero means the matrix cannot be inverted reliably, so the
                // caller receives null.
                if (Math.Abs(result[j][j]) < 1.0E-20)
                    return null; // matrix is singular


                // Stores each multiplier in the L part at [i][j], then subtracts that multiple of
                // pivot row j from the rest of row i.
                for (int i = j + 1; i < n; ++i)
                {
                    result[i][j] /= result[j][j];
                    for (int k = j + 1; k < n; ++k)
                        result[i][k] -= result[i][j] * result[j][k];
                }
            }
            return result;
        }
        /// <summary>
        /// Copies entries one by one, so the result shares no row arrays with the input.
        /// </summary>
        private static double[][] MatrixDuplicate(double[][] matrix)
        {
            double[][] result = MatrixCreate(matrix.Length, matrix[0].Length);
            for (int i = 0; i < matrix.Length; ++i)
                for (int j = 0; j < matrix[i].Length; ++j)
                    result[i][j] = matrix[i][j];
            return result;
        }
        /// <summary>
        /// Solves LU·x = b: forward substitution with the unit lower triangle, then back
        /// substitution with the upper triangle. b is copied into x first, so the caller's array is
        /// not changed.
        /// </summary>
        private static double[] HelperSolve(double[][] luMatrix, double[] b)
        {  // helper
            int n = luMatrix.Length;
            double[] x = new double[n];
            b.CopyTo(x, 0);

            // No division here because L has an implied diagonal of 1. The loop starts at 1
            // because x[0] already equals b[0].
            for (int i = 1; i < n; ++i)
            {
                double sum = x[i];
                for (int j = 0; j < i; ++j)
                    sum -= luMatrix[i][j] * x[j];
                x[i] = sum;
            }

            // Back substitution starts from the last row, which depends only on its own diagonal
            // entry. With n of 1 this single division is the whole solve.
            x[n - 1] /= luMatrix[n - 1][n - 1];
            for (int i = n - 2; i >= 0; --i)
            {
                double sum = x[i];
                for (int j = i + 1; j < n; ++j)
                    sum -= luMatrix[i][j] * x[j];
                x[i] = sum / luMatrix[i][i];
            }
            return x;
        }


        /// <summary>
        /// One two-item model per item pair, rebuilt by MakeDiagnosisItems; it must exist before
        /// ItemDiagnosis runs.
        /// </summary>
        [XmlIgnore]
        public List<MT_Method_Class> two_item_check { get; set; }
        /// <summary>
        /// Builds ItemNum·(ItemNum − 1)/2 models, e.g. 6 for 4 items in the order (0,1), (0,2),
        /// (0,3), (1,2), (1,3), (2,3). The unit space's sampleDatas must already be filled.
        /// </summary>
        public void MakeDiagnosisItems()
        {
            this.two_item_check = new List<MT_Method_Class>();
            for (int a = 0; a < this.ItemNum; a++)
            {
                for (int b = a + 1; b < this.ItemNum; b++)
                {
                    MT_Method_Class item_check = new MT_Method_Class();
                    // Init(2) reads the second table entries for these pair models' thresholds.
                    item_check.MT_Method_Class_Init(2);
                    item_check.SampleDataSet(0, this.sampleDatas[a]);
                    item_check.SampleDataSet(1, this.sampleDatas[b]);

                    // The result is not checked, so a pair whose correlation could not be inverted
                    // is still added. ItemDiagnosis then skips it when GetMDValue returns false.
                    item_check.MakeCorrelation();
                    this.two_item_check.Add(item_check);
                }
            }
        }
        /// <summary>
        /// Returns one value per item, the harmonic mean of the item's squared normalized value and
        /// the MD values of every pair that contains it. data is read for indexes 0 to ItemNum − 1
        /// with no length check.
        /// </summary>
        public double[] ItemDiagnosis(double[] data)
        {
            List<double>[] Diagnosis = new List<double>[this.ItemNum];
            // Each iteration creates and writes only its own Diagnosis[i], so the lists are safely
            // started in parallel. The squared normalized value is always the first entry.
            Parallel.For(0, ItemNum, i =>
            {
                double normalize_data = (data[i] - this.sampleDatas[i].Average) / this.sampleDatas[i].StandardDeviation;
                Diagnosis[i] = new List<double>();
                Diagnosis[i].Add(normalize_data * normalize_data);
            });

            int index = 0;
            for (int i = 0; i < this.ItemNum; i++)
            {
                for (int j = i + 1; j < this.ItemNum; j++)
                {
                    // Passes the raw values; the pair model normalizes them with its own copies of
                    // the two items' statistics.
                    double[] two_item = new double[2] { data[i], data[j] };
                    double result;
                    // The pair index relies on MakeDiagnosisItems adding pairs in the same (i, j)
                    // order as these loops, (0,1), (0,2), …, (1,2), …. Changing either loop order
                    // assigns MD values to the wrong items. A pair whose model could not be made
                    // gives no MD and adds nothing.
                    if (!this.two_item_check[index++].GetMDValue(out result, two_item))
                    {
                        continue;
                    }

                    // Adds the pair's MD to both of its items, so every item collects one entry
                    // from each working pair it belongs to.
                    for (int k = 0; k < this.ItemNum; k++)
                    {
                        if (k == i || k == j)
                        {
                            Diagnosis[k].Add(result);
                        }
                    }
                }
            }

            // Items are processed in order after all the parallel and pair work above has
            // finished, so every list is complete when it is read.
            double[] Item_result = new double[this.ItemNum];
            for (int i = 0; i < this.ItemNum; i++)
            {
                double denominator = 0;
                for (int j = 0; j < Diagnosis[i].Count; j++)
                {
                    denominator += 1.0 / Diagnosis[i][j];
                }

                // This is the harmonic mean of the item's own squared normalized value and its n−1
                // pair MD values, n entries in all when every pair model was made. Example with 3
                // items and entries 1, 2, 4: 3 / (1 + 0.5 + 0.25) = 1.714. An entry of 0 makes its
                // reciprocal infinite and the result 0.
                Item_result[i] = Diagnosis[i].Count / denominator;
            }

            return Item_result;
        }
    }
}

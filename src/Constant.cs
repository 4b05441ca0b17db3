/*
 * Holds the game's shared fixed values: screen size, item and shop ids, skill and equipment slot
 * counts, timings, rarity colors, sound and story trigger names, file names and chapter and level
 * type names. Nearly all of them are const, so each value is fixed at build time. HIT_EFFECT_COLOR
 * is the only static field, because Color cannot be const; it is why UnityEngine is imported. None
 * of the members holds state or depends on the others at run time, apart from WEEK_SECONDS being
 * built from DAY_SECONDS.
 */
using UnityEngine;

/// <summary>
/// 静态常量
/// </summary>
public class Constant
{
    //游戏窗口宽度
    public const int RESOLUTION_WIDTH = 1920;
    //游戏窗口高度
    public const int RESOLUTION_HEIGHT = 1080;
    //金卡转水晶商店限定的苹果ID
    public const int DIAMOND_TO_CRYSTAL_SHOP_ID = 11000;
    //金卡转强化星晶限定的苹果ID
    public const int DIAMOND_TO_STRENGTH_SHIP_ID = 11101;
    //金卡转魔晶芯片限定的苹果ID
    public const int DIAMOND_TO_MAGIC_CHIP_ID = 11201;
    //经验道具ID
    public const int EXP_ID = 4;
    //魔晶芯片道具ID
    public const int MAGIC_CHIP_ID = 70;
    //初级掉落宝箱ID
    public const int ONCE_CHEST_ID = 31100;
    //中级掉落宝箱ID
    public const int THREE_TIMES_CHEST_ID = 31101;
    //高级掉落宝箱ID
    public const int TEN_TIMES_CHEST_ID = 31102;
    //单人引导关卡ID
    public const int GUIDE_SINGLE_BATTLE_ID = 101;
    //多人引导关卡ID
    public const int GUIDE_MULTI_BATTLE_ID = 106;
    //引导关ID(选英雄引导)
    public const int GUIDE_LEVEL_ID = 100;
    //六个技能位置
    public const int SELECTED_SKILL_COUNT = 6;
    //技能列表总个数
    public const int SKILL_COUNT = 10;
    // 每个角色装备数
    public const int EQUIP_COUNT = 6;
    // 天赋个数
    public const int TALENT_COUNT = 10;
    //魔晶水晶ID
    public const int MAGIC_CRYSTAL_ID = 5;
    //魔晶钻石ID
    public const int MAGIC_DIAMOND_ID = 1;
    //金币ID
    public const int GOLDEN_COIN_ID = 5;
    //血币ID
    public const int BLOOD_COIN_ID = 20;
    //魔石ID
    public const int MAGIC_STONE_ID = 21;
    //灵土ID
    public const int LAND_STONE_ID = 101;
    //星猎币ID
    public const int STAR_HUNT_COIN = 102;
    //远征助理币ID
    public const int ASSISTANT_COIN = 107;
    //小诅咒ID
    public const int SMALL_CURSE_ID = 22;
    //大诅咒ID
    public const int BIG_CURSE_ID = 23;
    //能量ID
    public const int ENERGY_ID = 26;
    //好感度ID
    public const int ADD_FAVOR_ID = 28;
    //实力ID
    public const int STRENGTH_ID = 61;
    //皮肤类型ID
    public const int ITEM_TYPE_SKIN = 5;
    //宠物类型ID
    public const int ITEM_TYPE_PET = 7;
    //限时技能ID
    public const int TIME_DELAY_SKILL_ID = 30001;
    //能量增加的累计数值
    public const float POWER_INC_NUMBER_DELTA = 0.1f;
    //怪物消失时间
    public const float MONSTER_DISAPPEAR_TIME = 3f;
    //自动战斗时和怪物的距离系数
    public const float AUTO_FIGHT_DIS_SCALE = 1f;
    //角色移动或宠物状态同步定时器
    public const float NET_MOVE_SENDTIMER = 0.2f;
    //系统窗口淡入淡出时间
    public const float WINDOW_FADE_TIME = 0.5f;
    //文本提示滚动动画时间
    public const float MSG_DURATION = 3f;
    //应被击飞的角度
    public const float HALF_BOUNCE_ANGLE = 30f;
    //攻击方向夹角
    public const float BOUNCE_ANGLE = 60f;
    /// <summary>
    /// The bounce distances form a range from 2 to 8. Keep the minimum below the maximum when
    /// changing either one.
    /// </summary>
    public const float BOUNCE_MIN_DISTANCE = 2f;
    public const float BOUNCE_MAX_DISTANCE = 8f;
    // 战斗技能位置
    public const int BOUNCE_SKILL_SLOT = 0;
    /// <summary>
    /// SUPER_SKILL_SLOT (2), SUPER_SKILL_INDEX (4) and SUPER_SKILL_LAYER further down (3) are three
    /// different numbers, so none of them can stand in for another.
    /// </summary>
    public const int PET_SKILL_SLOT = 1;
    public const int SUPER_SKILL_SLOT = 2;
    public const int SUPER_SKILL_INDEX = 4;
    //祝福稀有度颜色
    public const string BOON_White = "#ABD2EA";
    /// <summary>
    /// Colors are #RRGGBB hex strings. The rarity order runs white, green, blue, purple, orange,
    /// the same order as the statue set below.
    /// </summary>
    public const string BOON_GREEN = "#75E289";
    public const string BOON_BLUE = "#11CAFF";
    public const string BOON_PURPLE = "#EB5BF8";
    public const string BOON_ORANGE = "#FFE60F";
    //祝福雕像稀有度颜色
    public const string BOON_STATUE_WHITE = "#E1D3EC";
    /// <summary>
    /// The statue colors differ from the blessing colors above for white, green and blue, while
    /// purple and orange have the same values.
    /// </summary>
    public const string BOON_STATUE_GREEN = "#54D77D";
    public const string BOON_STATUE_BLUE = "#13ECFF";
    public const string BOON_STATUE_PURPLE = "#EB5BF8";
    public const string BOON_STATUE_ORANGE = "#FFE60F";                              
    //角色和怪物声效
    public const string SOUND_出场 = "出场";
    /// <summary>
    /// Each value is the same text as the part of its constant name after SOUND_.
    /// </summary>
    public const string SOUND_受击 = "受击";
    public const string SOUND_攻击 = "攻击";
    public const string SOUND_复活 = "复活";
    public const string SOUND_失败 = "失败";
    public const string SOUND_胜利 = "胜利";
    public const string SOUND_警示 = "警示";
    public const string SOUND_待机 = "待机";
    //文件列表名字
    public const string STREAMING_ASSETS_FILElIST = "filelist.yxlr";
    //文件系统名字
    public const string FILE_SYSTEM_NAME = "FileSystem.yxlr";
    //文件系统md5名字
    public const string FILE_SYSTEM_NAME_MD5 = "FileSystemMd5.yxlr";
    //版本号文件
    public const string VERSION_NAME = "version.yxlr";
    //服务器提供的新包信息的文件
    public const string UPDATE_INFO_NAME = "updateinfo.yxlr";
    /// <summary>
    /// These are bare file names with no directory part.
    /// </summary>
    public const string APK_PATCH_NAME = "yxlr.apk";
    public const string APK_PATCH_VERSION_NAME = "yxlr_path_version.txt";
    //缓存目录名字
    public const string CACHE_DIR_NAME = "___Cache";
    //角色缓存人数限制
    public const int LIST_MAXSIZE_ACTOR = 20;
    //随机关卡类型
    public const string CHAPTER_TYPE_RANDOM = "DriftCopy";
    //主线关卡类型
    public const string CHAPTER_TYPE_MAIN = "MainLine";
    //刻度关卡类型
    public const string CHAPTER_TYPE_CONTRACT = "ContractCopy";
    //活动关卡类型
    public const string CHAPTER_TYPE_ACTIVITY = "ActivityCopy";
    //特殊玩法类型(迷宫，日程活动)
    public const string CHAPTER_TYPE_SPECIAL = "special";
    //剧情技能产生的慢动作速率
    public const float TIME_SLOW_SCALE = 0.3f;
    //大招技能所在的技能索引
    public const int SUPER_SKILL_LAYER = 3;
    //受击文字显示的时间
    public const float HIT_EFFECT_TIME = 5f;
    //受击文字显示的颜色
    public static Color HIT_EFFECT_COLOR = new Color(0.91f, 0.91f, 0.91f, 0.7f);
    //信号已满提示语
    public const string EXPLORE_LEVEL_MAX = "信号已满";
    //检测资源日志开关
    public const bool CHECK_RES_LOG_ENABLED = false;
    // 剧情触发事件类型
    public const string START_LEVEL_STORY = "进入场景";
    /// <summary>
    /// Each story trigger type has its own distinct text value, START_LEVEL_STORY above included. A
    /// new trigger needs text that no other entry uses.
    /// </summary>
    public const string END_LEVEL_STORY = "战斗结束";
    public const string MONSTER_EVENT_STORY = "刷出指定怪物时";
    public const string NPC_EVENT_STORY = "场景中出现指定NPC";
    public const string BOON_EVENT_STORY = "获得祝福";
    public const string BLOOD_EVENT_STORY = "角色血量变化";
    public const string BUFF_EVENT_STORY = "获得buff";
    public const string SKILL_EVENT_STORY = "角色释放技能";
    public const string GETITEM_EVENT_STORY = "获得道具";
    public const string ACCITEM_EVENT_STORY = "累计获得道具";
    public const string PETSKILL_EVENT_STORY = "宠物释放指定技能";
    public const string ACTORHALL_EVENT_STORY = "大厅互动角色";
    public const string PETHALL_EVENT_STORY = "大厅互动宠物";
    public const string COMPLETELEVEL_EVENT_STORY = "通关完成";
    public const string PLAYERLEVEL_EVENT_STORY = "玩家达到等级";
    public const string UNLOCKNEWAREA_EVENT_STORY = "解锁新区域";
    public const string COMPLETEEVENT_EVENT_STORY = "完成事件";
    /// <summary>
    /// Part of the trigger group above even though its name lacks the _EVENT_STORY suffix.
    /// </summary>
    public const string BOSS_APPEAR = "指定BOSS出场动画播放";
   
    //宠物切换冷却时间
    public const float BATTLE_PET_SWITCH_CD = 5f;
    //宠物加蓝冷却时间
    public const float BATTLE_PET_REFILLMP_CD = 5f;
    //技能还在CD中提示
    public const string BUTTON_IN_CD_TIP = "请勿频繁操作";

    /// <summary>
    /// Equal to EQUIP_COUNT, CRYSTAL_EQUIP_COUNT and SELECTED_SKILL_COUNT, but kept as a separate
    /// constant, so each count can change on its own.
    /// </summary>
    public const int GEM_SLOT_LENGTH = 6; 
    //一整天秒数
    public const int DAY_SECONDS = 24 * 3600;
    /// <summary>
    /// Built from DAY_SECONDS: 24 × 3600 = 86400 seconds a day, so 7 × 86400 = 604800. This is well
    /// within int range.
    /// </summary>
    public const int WEEK_SECONDS = 7 * DAY_SECONDS;
    /// <summary>
    /// The same 3600 that DAY_SECONDS multiplies by 24, here as its own constant.
    /// </summary>
    public const int HOUR_SECONDS = 3600;
    //雕像灰态品级
    public const int STATUE_ITEM_GRAY = -1;
    //全屏情况下背包一排的图片数
    public const int INVENTORY_FULLSCREEN_COLUMNS = 6;
    //非全屏情况下背包一排的图片数
    public const int INVENTORY_NOT_FULLSCREEN_COLUMNS = 5;
    //全屏情况下背包的X坐标
    public const int INVENTORY_FULLSCREEN_X_POS = -666;
    //非全屏情况下背包的X坐标
    public const int INVENTORY_NOT_FULLSCREEN_X_POS = -477;

    // 战斗剧情任意章节id
    public const int BATTLESTORY_ANYCHAPTERID = 0;
    /// <summary>
    /// Both are 0, the same value BATTLESTORY_ANYCHAPTERID uses for any chapter.
    /// </summary>
    public const int BATTLESTORY_ANYROLE = 0;
    public const int BATTLESTORY_INTERACTE_ROLE = 0;
    /// <summary>
    /// MIN 0 and MAX 10000 are the two ends of the probability range. INFINITE_PLAYCOUNT uses -1, a
    /// value below any real count of plays.
    /// </summary>
    public const int BATTLESTORY_MAX_PROBABILITY = 10000;
    public const int BATTLESTORY_MIN_PROBABILITY = 0;
    public const int BATTLESTORY_INFINITE_PLAYCOUNT = -1;
    //战斗剧情下一句为空时
    public const string BATTLESTORY_NEXTCONTENT_NOTHING = "0";

    //宠物强化材料id
    public const int PET_INTENSIFY_PRISTINE = 8;
    //锻晶强化材料id
    public const int GEM_MATERIALS = 18;
    /// <summary>
    /// Sits next to GEM_MATERIALS (18) under the same material-id comment, with the next id, 19.
    /// </summary>
    public const int TALEN_MATERIALS = 19;
    //雕像获得流程
    public const int RACING_STATUE_ID = 1081;

    /// <summary>
    /// Paired with RACING_STATUE_ID just above, one id apart (1080 and 1081).
    /// </summary>
    public const int GUARD_STATUE_ID = 1080;
    // 公告请求服务器地址
    public const string ANNOUNCEMENT_HTTP_PATH = "http://notice.example/entry/notice/notice.php";
    // 新闻播报时间（补丁补丁协程检测更新cd时间）
    public const int ANNOUNCEMENT_PLAY_TIME = 15;
    // 事件窗口请求服务器时间标识
    public const string LINK_SERVER_TIME = "?utctime=";
    // 晶槽数
    public const int CRYSTAL_EQUIP_COUNT = 6;
    //建造占卜盘道具Id
    public const int LEVEL_NPC_BUILD_ITEM_ID = 27;
    //排名每页显示条数
    public const int RANK_PAGE_COUNT = 5;
    //晶核道具id
    public const int CRYSTAL_CORE = 31;
    /// <summary>
    /// This 27 is an item type, not an item id like LEVEL_NPC_BUILD_ITEM_ID, which also holds 27.
    /// </summary>
    public const int CRYSTAL_INTENSIFY_ITEM_TYPE = 27;

    //主角起始ID
    public const int PET_STARTING_CTRL_INDEX = 1;
    //最多可携带宠物个数(不含跟随性的宠物)
    public const int MAX_PET_COUNT = 2;
    //成就类型默认0子类型
    public const int ACHIEVEMENT_DEFAULT_SUBTYPE = 0;
    //成就类型默认90章节类型
    public const int ACHIEVEMENT_DEFAULT_CHAPTERID = 90;

    //掉落金币
    public const string BOSS_PENDING_GOLD = "bossPendingGold";
    /// <summary>
    /// Like BOSS_PENDING_GOLD, each value is the constant's name written in camelCase.
    /// </summary>
    public const string PERFORM_MONSTER_PENDING_GOLD = "performMonsterPendingGold";

    //所有关卡和事件类型
    //探索
    public const string LEVEL_FIGHT_EXPLORE = "探索";
    //事件
    public const string LEVEL_FIGHT_EVENT = "事件";
    //日常
    public const string LEVEL_FIGHT_DAILY = "日常";
    //刻度
    public const string LEVEL_FIGHT_CONTRACT = "刻度";
    //活动
    public const string LEVEL_FIGHT_ACTIVITY = "活动";
    
    //角色
    public const string ITEM_HERO = "角色";
    //圣器
    public const string ITEM_PYX = "圣器";
    //翅膀
    public const string ITEM_WING = "翅膀";
    //武器
    public const string ITEM_WEAPON = "武器";
    //宠物
    public const string ITEM_PET = "宠物";
}

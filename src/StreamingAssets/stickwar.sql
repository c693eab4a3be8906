PRAGMA foreign_keys = OFF;
BEGIN TRANSACTION;

CREATE TABLE game_progress (
    id            INTEGER PRIMARY KEY NOT NULL,
    difficult     INTEGER NOT NULL DEFAULT 0,
    time          INTEGER NOT NULL DEFAULT 0,
    upgradePoint  INTEGER NOT NULL DEFAULT 3,
    currLevel     INTEGER NOT NULL DEFAULT 0,
    is_unlimited  INTEGER NOT NULL DEFAULT 0,
    zombies       INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE upgrade_info (
    id           INTEGER PRIMARY KEY NOT NULL,
    role_type    INTEGER NOT NULL,
    hp           REAL    NOT NULL DEFAULT 0,
    damage       REAL    NOT NULL DEFAULT 0,
    block        REAL    NOT NULL DEFAULT 0,
    rate         REAL    NOT NULL DEFAULT 0,
    speed        REAL    NOT NULL DEFAULT 0,
    `limit`      INTEGER NOT NULL DEFAULT 0,
    bagCapacity  REAL    NOT NULL DEFAULT 0,
    "desc"       TEXT    NOT NULL DEFAULT '',
    name         TEXT    NOT NULL DEFAULT ''
);

CREATE TABLE role_info (
    id           INTEGER PRIMARY KEY NOT NULL,
    hp           INTEGER NOT NULL DEFAULT 0,
    damage       INTEGER NOT NULL DEFAULT 0,
    rate         REAL    NOT NULL DEFAULT 0,
    speed        REAL    NOT NULL DEFAULT 0,
    armor        INTEGER NOT NULL DEFAULT 0,
    block        INTEGER NOT NULL DEFAULT 0,
    attackRange  INTEGER NOT NULL DEFAULT 0,
    chaseRange   INTEGER NOT NULL DEFAULT 0,
    arriveRange  INTEGER NOT NULL DEFAULT 0,
    sonLimit     INTEGER NOT NULL DEFAULT 0,
    bagCapacity  INTEGER NOT NULL DEFAULT 0,
    role_desc    TEXT    NOT NULL DEFAULT ''
);

CREATE TABLE global_data (
    diamond  INTEGER NOT NULL DEFAULT 0,
    prop0    INTEGER NOT NULL DEFAULT 0,
    prop1    INTEGER NOT NULL DEFAULT 0,
    prop2    INTEGER NOT NULL DEFAULT 0,
    prop3    INTEGER NOT NULL DEFAULT 0,
    prop4    INTEGER NOT NULL DEFAULT 0,
    prop5    INTEGER NOT NULL DEFAULT 0,
    prop6    INTEGER NOT NULL DEFAULT 0,
    prop7    INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE relation_progress_upgrade (
    progress_id    INTEGER NOT NULL,
    upgrade_id     INTEGER NOT NULL,
    upgrade_level  INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (progress_id, upgrade_id)
);

CREATE TABLE train_info (
    role_type  INTEGER PRIMARY KEY NOT NULL,
    time       REAL    NOT NULL,
    price      INTEGER NOT NULL
);

CREATE TABLE conf_game_level (
    id          INTEGER PRIMARY KEY NOT NULL,
    level       INTEGER NOT NULL,
    is_endless  INTEGER NOT NULL DEFAULT 0,
    gold_left   INTEGER NOT NULL DEFAULT 0,
    gold_right  INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE conf_skill_level (
    level_id     INTEGER NOT NULL,
    skill_id     INTEGER NOT NULL,
    skill_level  INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (level_id, skill_id)
);

-- Skills. Values are per-level fractions added to a 1.0 multiplier (max level 3).
-- limit is an int per level: extra summons for the wizard, extra gold rate for the castle.
-- IRole.updateRoleInfo assigns (not adds) limit, so the wizard's summon skill is its last row.
INSERT INTO upgrade_info (id, role_type, hp, damage, block, rate, speed, `limit`, bagCapacity, "desc", name) VALUES
    ( 1, 0, 0.0,  0.0,  0.0, 0.0,  0.0,  0, 0.2, '矿袋容量每级+20%\n一次带回更多黄金', '大号矿袋'),
    ( 2, 0, 0.0,  0.2,  0.0, 0.0,  0.0,  0, 0.0, '每次挖矿获得的黄金每级+20%', '熟练挖掘'),
    ( 3, 0, 0.1,  0.0,  0.0, 0.0,  0.1,  0, 0.0, '移动速度每级+10%\n生命值每级+10%', '健步如飞'),
    ( 4, 1, 0.0,  0.1,  0.0, 0.0,  0.0,  0, 0.0, '剑士攻击力每级+10%', '锋利剑刃'),
    ( 5, 1, 0.15, 0.0,  0.0, 0.0,  0.0,  0, 0.0, '剑士生命值每级+15%', '坚韧体魄'),
    ( 6, 1, 0.0,  0.0,  0.0, 0.1,  0.1,  0, 0.0, '攻击速度每级+10%\n移动速度每级+10%', '疾风步'),
    ( 7, 2, 0.0,  0.15, 0.0, 0.0,  0.0,  0, 0.0, '弓箭手攻击力每级+15%', '穿甲箭'),
    ( 8, 2, 0.0,  0.0,  0.0, 0.15, 0.0,  0, 0.0, '弓箭手攻击速度每级+15%', '速射'),
    ( 9, 3, 0.15, 0.0,  0.0, 0.0,  0.0,  0, 0.0, '战士生命值每级+15%', '重甲'),
    (10, 3, 0.0,  0.0,  0.2, 0.0,  0.0,  0, 0.0, '格挡几率每级+20%\n格挡可完全抵消一次伤害', '盾墙'),
    (11, 3, 0.0,  0.1,  0.0, 0.0,  0.0,  0, 0.0, '战士攻击力每级+10%', '破阵长矛'),
    (12, 4, 0.0,  0.15, 0.0, 0.1,  0.0,  0, 0.0, '法术伤害每级+15%\n施法速度每级+10%', '奥术精通'),
    (13, 4, 0.0,  0.0,  0.0, 0.0,  0.0,  1, 0.0, '每级多召唤1名亡灵剑士', '召唤精通'),
    (14, 5, 0.0,  0.15, 0.0, 0.0,  0.0,  0, 0.0, '巨人攻击力每级+15%', '巨力'),
    (15, 5, 0.2,  0.0,  0.0, 0.0,  0.0,  0, 0.0, '巨人生命值每级+20%', '石肤'),
    (16, 7, 0.0,  0.15, 0.0, 0.0,  0.0,  0, 0.0, '城堡弓箭手攻击力每级+15%', '强弓'),
    (17, 7, 0.0,  0.0,  0.0, 0.15, 0.0,  0, 0.0, '城堡弓箭手攻击速度每级+15%', '连珠箭'),
    (18, 8, 0.2,  0.0,  0.0, 0.0,  0.0,  0, 0.0, '雕像生命值每级+20%', '加固雕像'),
    (19, 8, 0.0,  0.0,  0.0, 0.0,  0.0,  1, 0.0, '每10秒额外获得10黄金/级', '黄金税收');

-- Base stats, one row per RoleType (id = RoleType value).
-- rate = seconds between attacks; 0 miner: damage = gold per swing, attackRange = reach to the mine;
-- 4 wizard: sonLimit = summons kept; 8 castle: hp = statue hp, sonLimit = base gold rate (10 * rate every 10 s).
INSERT INTO role_info (id, hp, damage, rate, speed, armor, block, attackRange, chaseRange, arriveRange, sonLimit, bagCapacity, role_desc) VALUES
    (0,  100,  5, 1.0, 7.0, 0,  0,  3,  6,  3, 0, 30, '矿工：在金矿挖掘黄金并运回雕像，是军队的经济来源。'),
    (1,  150, 18, 1.0, 4.0, 1,  0,  2, 10,  6, 0,  0, '剑士：廉价灵活的近战步兵，能跃起突袭眼前的敌人。'),
    (2,  100, 14, 1.5, 3.5, 0,  0, 10, 14, 12, 0,  0, '弓箭手：在后排远程射击，生命值较低，需要前排保护。'),
    (3,  400, 30, 1.5, 3.0, 2, 64,  2,  8,  5, 0,  0, '战士：身披重甲手持盾牌，能格挡攻击，是坚固的前排。'),
    (4,  180, 25, 3.0, 3.0, 0,  0,  8, 12, 10, 2,  0, '法师：释放范围法术击退敌人，并不断召唤亡灵剑士助战。'),
    (5, 1500, 50, 3.0, 2.5, 3,  0,  3,  8,  5, 0,  0, '巨人：行动缓慢但力大无穷，每一击都能震退一片敌人。'),
    (6,   80, 10, 1.2, 4.0, 0,  0,  2, 10,  6, 0,  0, '亡灵剑士：法师召唤出的仆从，生命值较低。'),
    (7,  200, 15, 1.5, 3.5, 1,  0, 12, 20, 14, 0,  0, '城堡弓箭手：驻守时在雕像前放箭，倒下后会自动补充。'),
    (8, 3000,  0, 0.0, 0.0, 0,  0,  0,  0,  0, 2,  0, '雕像：我方的根基，被摧毁即战败；每10秒自动产出黄金。');

INSERT INTO global_data (diamond, prop0, prop1, prop2, prop3, prop4, prop5, prop6, prop7)
    VALUES (300, 0, 0, 0, 0, 0, 0, 0, 0);

-- Training time in seconds and price in gold for the six trainable types.
INSERT INTO train_info (role_type, time, price) VALUES
    (0,  3.0,  50),
    (1,  3.0,  60),
    (2,  4.0, 100),
    (3,  6.0, 200),
    (4,  8.0, 300),
    (5, 15.0, 600);

INSERT INTO conf_game_level (id, level, is_endless, gold_left, gold_right) VALUES
    (1, 0, 0, 300,  60),
    (2, 1, 0, 350, 100),
    (3, 2, 0, 400, 200),
    (4, 3, 0, 450, 250),
    (5, 4, 0, 500, 300),
    (6, 5, 0, 600, 450);

-- Enemy skill levels: every skill for every level, 0,1,1,2,2,3 from the first level to the last.
INSERT INTO conf_skill_level (level_id, skill_id, skill_level)
    SELECT l.id, u.id, (l.level * 3 + 2) / 5
    FROM conf_game_level AS l, upgrade_info AS u
    ORDER BY l.id, u.id;

COMMIT;

-- OKTODO 初始数据库（构建时由 sqlite3 生成 business/bin/template.db）
-- 表与字段同 Model 中的实体类；日期存为可比较、可排序的文本 yyyy-MM-dd HH:mm:ss；
-- Account 的 MONEY/BALANCE 以分为单位，声明为 REAL，使 money/100 按 MySQL 的方式得到小数。

CREATE TABLE Accesslog (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    USERID INT,
    URL TEXT,
    MODULE INT,
    IP TEXT,
    ACCESSTIME DATETIME,
    REFER_URL TEXT,
    FROMSS INT
);
CREATE TABLE Account (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    ACCGUID TEXT,
    BIGTYPE TEXT,
    SMALLTYPE TEXT,
    BOOKCODE TEXT,
    WHENTIME DATETIME,
    CONTENT TEXT,
    CONTENT2 TEXT,
    PERSONIDS TEXT,
    PLANID INT,
    MONEY REAL,
    BALANCE REAL,
    STAR INT,
    NOJRSZ INT,
    AFFIXGUID TEXT,
    AUTHTYPE INT,
    ISDEFAULTAUTH INT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Affix (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    AFFIXGUID TEXT,
    BIZID INT,
    CURNAME TEXT,
    ORINAME TEXT,
    THUNAME TEXT,
    AFFIXTYPE TEXT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Diary (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    DIAGUID TEXT,
    DATE DATETIME,
    WEEK TEXT,
    LUNARDATE TEXT,
    WEATHER INT,
    MOOD INT,
    CONTENT TEXT,
    CONTENT2 TEXT,
    AFFIXGUID TEXT,
    AUTHTYPE INT,
    ISDEFAULTAUTH INT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Dic (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    PID INT,
    DICGUID TEXT,
    PDICGUID TEXT,
    DICNAME TEXT,
    DICCODE TEXT,
    DICTYPEID INT,
    DICTYPEGUID TEXT,
    ISSYS INT,
    DICORDER INT,
    DICDESC TEXT,
    DICSTATUS INT,
    ISSTAR INT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Dictype (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    PID INT,
    DICTYPE_NAME TEXT,
    DICTYPE_CODE TEXT,
    DICGUID TEXT,
    PDICGUID TEXT,
    ISCUSTOM INT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Doc (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    DOCGUID TEXT,
    TITLE TEXT,
    DOCTYPE TEXT,
    CONTENT TEXT,
    CONTENT2 TEXT,
    PLANID INT,
    STAR INT,
    AFFIXGUID TEXT,
    AUTHTYPE INT,
    ISDEFAULTAUTH INT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Events (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EVEGUID TEXT,
    BIGTYPE TEXT,
    SMALLTYPE TEXT,
    WHENTIME DATETIME,
    CONTENT TEXT,
    CONTENT2 TEXT,
    ISTX INT,
    TXTYPE TEXT,
    TXREP TEXT,
    TXTIME DATETIME,
    TXENDTIME DATETIME,
    PERSONIDS TEXT,
    PLANID INT,
    STAR INT,
    AFFIXGUID TEXT,
    AUTHTYPE INT,
    ISDEFAULTAUTH INT,
    ISCHECKIN INT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Person (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    PERGUID TEXT,
    PERSONNAME TEXT,
    SEX INT,
    PHONE TEXT,
    EMAIL TEXT,
    BIRTHDAY DATETIME,
    PERSONTYPE TEXT,
    USERCODE TEXT,
    STATUS INT,
    INTRO TEXT,
    STAR INT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Plan (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    PLANGUID TEXT,
    PPLANGUID TEXT,
    PID INT,
    PLANNAME TEXT,
    CONTENT TEXT,
    CONTENT2 TEXT,
    ISTX INT,
    STAR INT,
    ISLABEL INT,
    STARTTIME DATETIME,
    ENDTIME DATETIME,
    REALSTARTTIME DATETIME,
    REALENDTIME DATETIME,
    PRIORIRY_CODE TEXT,
    PLANTYPE TEXT,
    PLANSTATUS TEXT,
    WORKTIME INT,
    AFFIXGUID TEXT,
    USERID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Users (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    USERGUID TEXT,
    USERNAME TEXT,
    LOGINNAME TEXT,
    USERCODE TEXT,
    GRADE INT,
    EMAIL TEXT,
    PASSWORD TEXT,
    EMAILTESTCODE TEXT,
    EMAILTESTTIME DATETIME,
    USERTYPE INT,
    PROVICE TEXT,
    REGSOURCE INT,
    DIYCODE TEXT,
    LASTLOGINTIME DATETIME,
    BEFORELOGINTIME DATETIME,
    TOKEN TEXT,
    ISACTIVE INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE UserToken (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    USERID INT,
    TOKEN TEXT,
    ADDTIME DATETIME
);
CREATE TABLE Suggestion (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    USERNAME TEXT,
    EMAIL TEXT,
    CONTENT TEXT,
    ADDTIME DATETIME
);
CREATE TABLE Team (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    TEAMCODE TEXT,
    STATUS INT,
    PERSONID INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Friend (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    USERID INT,
    FRIENDID INT,
    STATUS INT,
    ADDTIME DATETIME,
    EDITTIME DATETIME
);
CREATE TABLE Message (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    CONTENT TEXT,
    BIZID INT,
    TYPE INT,
    STATUS INT,
    RECEIVER_ID INT,
    ADDUSERID INT,
    ADDTIME DATETIME,
    EDITUSERID INT,
    EDITTIME DATETIME
);
CREATE TABLE Auth (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    PERSONID INT,
    DATATYPE INT,
    DATAID INT,
    OPTYPE INT,
    ADDUSERID INT,
    ADDTIME DATETIME
);
CREATE TABLE PlanMember (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    PLANID INT,
    PERSONID INT,
    MEMBERTYPE INT,
    ADDUSERID INT,
    ADDTIME DATETIME
);
CREATE TABLE RequestData (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    RequestId TEXT,
    RequestContent TEXT
);

-- 字典类型：ISCUSTOM=1 的类型在注册时为新用户复制 userid=0 的默认字典（DicBIZ.CreateDefaultDic）
INSERT INTO Dictype (ID,PID,DICTYPE_NAME,DICTYPE_CODE,DICGUID,ISCUSTOM,USERID,ADDTIME,EDITTIME) VALUES
(1,0,'计划分类','JHFL','3c3565d1-7447-43ed-a29e-a05bc5785ac2',1,0,datetime('now','localtime'),datetime('now','localtime')),
(2,0,'事件分类','SJ','f38f5ef3-e489-4469-912a-ea2d07bf3161',1,0,datetime('now','localtime'),datetime('now','localtime')),
(3,0,'收支分类','SZ','20784718-03cb-4dec-92c1-c8868bfd0cd3',1,0,datetime('now','localtime'),datetime('now','localtime')),
(4,0,'账本分类','ZBFL','256ed0f4-7a30-45ac-b9f4-dca4229f5362',1,0,datetime('now','localtime'),datetime('now','localtime')),
(5,0,'文档分类','WJLX','83b59133-e2a7-43fe-aad7-14295ccaf6df',1,0,datetime('now','localtime'),datetime('now','localtime')),
(6,0,'附件类型','FJLX','0c4603ce-0f63-47ae-8e91-e9d1718d7a2d',0,0,datetime('now','localtime'),datetime('now','localtime')),
(7,0,'人员分类','RYFL','f73c3b39-8f94-4a72-b651-d25fad051c1d',1,0,datetime('now','localtime'),datetime('now','localtime')),
(8,0,'团队','TEAM','2508b382-5692-4348-b4d9-94dd2b4f7a52',1,0,datetime('now','localtime'),datetime('now','localtime')),
(9,0,'计划状态','JHZT','b33a5f14-34e4-4280-ad2f-f51c1e78fb85',0,0,datetime('now','localtime'),datetime('now','localtime')),
(10,0,'计划优先级','JHYXJ','b9a801a9-416d-4f67-b56a-ba987ed360e6',0,0,datetime('now','localtime'),datetime('now','localtime')),
(11,0,'重复类型','CFLX','a54a54a0-dd4c-4776-b785-8a1432c4fcf0',0,0,datetime('now','localtime'),datetime('now','localtime')),
(12,0,'模块分类','MKFL','3bc8cfe9-2881-4344-82f6-645e9f2af24d',0,0,datetime('now','localtime'),datetime('now','localtime'));

-- 字典：ISSYS=1 为所有用户共用的系统字典；userid=0 且 ISSYS=0 的为新用户复制的默认字典
-- 收支大类“收入”“支出”：编码 1/2，ID 14/15，DICGUID 为程序中写定的两个GUID（AccountBIZ、PortalBIZ 按这些取数）
INSERT INTO Dic (ID,PID,DICGUID,DICNAME,DICCODE,DICTYPEID,DICTYPEGUID,ISSYS,DICORDER,DICSTATUS,ISSTAR,USERID,ADDTIME,EDITTIME) VALUES
(1,0,'c77c32eb-dd88-409f-9a1b-af513770a4d0','学习','c77c32eb-dd88-409f-9a1b-af513770a4d0',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(2,1,'e598642f-7c65-4f05-aa85-0e46901eafed','读书','e598642f-7c65-4f05-aa85-0e46901eafed',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(3,1,'cc0b9771-6bff-4a74-a8b2-d760b5145076','英语','cc0b9771-6bff-4a74-a8b2-d760b5145076',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(4,0,'eb8ed081-4ca5-43e0-b132-4b2b82584c3a','健康','eb8ed081-4ca5-43e0-b132-4b2b82584c3a',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(5,4,'77a51d7c-dd2f-4819-9a23-887d49fecd10','运动','77a51d7c-dd2f-4819-9a23-887d49fecd10',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(6,4,'75a9e566-e147-47a2-a389-a3636d41b5d3','早睡','75a9e566-e147-47a2-a389-a3636d41b5d3',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(7,0,'10eeca61-e888-4cb3-9c66-304b205209fe','工作','10eeca61-e888-4cb3-9c66-304b205209fe',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(8,7,'540e5d58-4937-407f-ae0b-a0710dc193e6','会议','540e5d58-4937-407f-ae0b-a0710dc193e6',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(9,0,'3cc5a104-33b6-490e-957e-032a9e36e082','待定','3cc5a104-33b6-490e-957e-032a9e36e082',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,4,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(10,9,'23eefb58-0351-4f0b-a0ed-2ea41bca9e68','默认','23eefb58-0351-4f0b-a0ed-2ea41bca9e68',2,'f38f5ef3-e489-4469-912a-ea2d07bf3161',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(11,14,'597d2a41-deba-44be-9345-4b42d4d006f3','工资','597d2a41-deba-44be-9345-4b42d4d006f3',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(12,14,'70edc56b-8c27-499e-82d4-1943d68a19a3','奖金','70edc56b-8c27-499e-82d4-1943d68a19a3',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',0,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(13,14,'d0e0b5b0-b166-4394-bad8-4cea21b42b53','其他收入','d0e0b5b0-b166-4394-bad8-4cea21b42b53',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',0,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(14,0,'114e5589-8335-4c64-8b32-91f7e416cdb1','收入','1',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',1,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(15,0,'a95612df-ce71-4edd-b821-d52807475431','支出','2',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',1,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(16,15,'97099940-1d1c-45a6-ae43-b3350d832ad0','餐饮','97099940-1d1c-45a6-ae43-b3350d832ad0',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(17,15,'d75b409d-f52f-4a1c-9816-0ba3c3423d90','交通','d75b409d-f52f-4a1c-9816-0ba3c3423d90',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',0,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(18,15,'13a82b55-4058-465f-89b4-a3ca7cb13593','购物','13a82b55-4058-465f-89b4-a3ca7cb13593',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',0,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(19,15,'0b480a7b-f583-4e90-aee0-81c73d559820','其他支出','0b480a7b-f583-4e90-aee0-81c73d559820',3,'20784718-03cb-4dec-92c1-c8868bfd0cd3',0,4,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(20,0,'b508eae7-ce83-4956-9c3c-45d11635377f','默认账本','b508eae7-ce83-4956-9c3c-45d11635377f',4,'256ed0f4-7a30-45ac-b9f4-dca4229f5362',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(21,0,'35a1ecd4-b525-4f98-b9ea-8908936bd4fd','工作文档','35a1ecd4-b525-4f98-b9ea-8908936bd4fd',5,'83b59133-e2a7-43fe-aad7-14295ccaf6df',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(22,0,'a7b41aea-4a4d-4abe-851a-16e84402ae85','学习笔记','a7b41aea-4a4d-4abe-851a-16e84402ae85',5,'83b59133-e2a7-43fe-aad7-14295ccaf6df',0,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(23,0,'a5e3ba1a-c8fa-4434-80df-6ca2440748a0','生活记录','a5e3ba1a-c8fa-4434-80df-6ca2440748a0',5,'83b59133-e2a7-43fe-aad7-14295ccaf6df',0,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(24,0,'b6b542d1-2b61-42a5-8a12-2d1292a2083c','家人','b6b542d1-2b61-42a5-8a12-2d1292a2083c',7,'f73c3b39-8f94-4a72-b651-d25fad051c1d',0,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(25,0,'c39588d7-085f-4f87-876c-3de9d135cdfd','朋友','c39588d7-085f-4f87-876c-3de9d135cdfd',7,'f73c3b39-8f94-4a72-b651-d25fad051c1d',0,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(26,0,'11d06d27-df8f-4bff-81dd-493140e9250c','同事','11d06d27-df8f-4bff-81dd-493140e9250c',7,'f73c3b39-8f94-4a72-b651-d25fad051c1d',0,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(27,0,'b02673c6-f9fb-446d-952a-5a8930cb7469','同学','b02673c6-f9fb-446d-952a-5a8930cb7469',7,'f73c3b39-8f94-4a72-b651-d25fad051c1d',0,4,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(28,0,'b30f39fb-05ad-456c-960f-e665c12f6c14','word','1',6,'0c4603ce-0f63-47ae-8e91-e9d1718d7a2d',1,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(29,0,'95dd17f7-24ea-4e2b-a597-af4cd4091e28','excel','2',6,'0c4603ce-0f63-47ae-8e91-e9d1718d7a2d',1,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(30,0,'b7bcfe18-3111-4f4c-96bd-6e5f11d2c00e','图像','3',6,'0c4603ce-0f63-47ae-8e91-e9d1718d7a2d',1,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(31,0,'4563b1d2-8d0b-410c-bf04-c8b0843f5910','pdf','4',6,'0c4603ce-0f63-47ae-8e91-e9d1718d7a2d',1,4,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(32,0,'19534895-2e98-4150-a842-a66d7052f186','其他','5',6,'0c4603ce-0f63-47ae-8e91-e9d1718d7a2d',1,5,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(33,0,'e7669753-30a9-42b7-b9f4-e808c0df5018','未开始','1',9,'b33a5f14-34e4-4280-ad2f-f51c1e78fb85',1,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(34,0,'0c6803fb-8b48-47b4-b436-73b91b49ac30','进行中','2',9,'b33a5f14-34e4-4280-ad2f-f51c1e78fb85',1,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(35,0,'c0f39041-9187-43ce-8509-ae7cb0b6d1ae','已完成','3',9,'b33a5f14-34e4-4280-ad2f-f51c1e78fb85',1,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(36,0,'3353d0f6-a08b-47a8-abcf-8e19b3b3467e','重要又紧急','1',10,'b9a801a9-416d-4f67-b56a-ba987ed360e6',1,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(37,0,'73045f7e-a737-4f7c-aed0-301042d34d53','重要但不紧急','2',10,'b9a801a9-416d-4f67-b56a-ba987ed360e6',1,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(38,0,'91810589-c1ed-43e7-be77-f7a7db7f9c61','不紧急也不重要','3',10,'b9a801a9-416d-4f67-b56a-ba987ed360e6',1,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(39,0,'b70a5d0a-6b65-48fa-b26d-3dd316a1aac9','紧急但不重要','4',10,'b9a801a9-416d-4f67-b56a-ba987ed360e6',1,4,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(40,0,'45170f99-4415-4d2b-b8ca-f017150d19c1','不重复','1',11,'a54a54a0-dd4c-4776-b785-8a1432c4fcf0',1,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(41,0,'64c47e47-13e0-4cb6-98d2-5ded1a92a9c4','每天','2',11,'a54a54a0-dd4c-4776-b785-8a1432c4fcf0',1,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(42,0,'3d5d5079-b5d6-4b5e-9f75-e2764f36f39c','每周','3',11,'a54a54a0-dd4c-4776-b785-8a1432c4fcf0',1,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(43,0,'74c43a66-35ea-4c5e-90fe-f61c48ed731a','每月','4',11,'a54a54a0-dd4c-4776-b785-8a1432c4fcf0',1,4,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(44,0,'e267637b-83ad-4ee1-bd52-7b22574e0960','每年','5',11,'a54a54a0-dd4c-4776-b785-8a1432c4fcf0',1,5,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(45,0,'5a9dfc5a-ec98-4b73-b6ae-fef526e6d88b','首页','0',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,0,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(46,0,'82f5a86d-31dc-4e6e-9ec6-9ae99489e155','日记','1',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,1,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(47,0,'f68685a7-397d-443a-8863-0f05e023ca0c','计划','2',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,2,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(48,0,'8d6d308a-10e9-4a81-b095-4f0c952e4e71','事件','3',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,3,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(49,0,'aa9ceab9-60c7-4423-8730-83c72ddd0b46','记账','4',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,4,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(50,0,'f5131bdf-7093-4fea-be5a-a44055b816d3','文档','5',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,5,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(51,0,'0ecef8e9-eb9d-4127-b135-660240a93d2b','人脉','6',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,6,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(52,0,'0171ae9f-b5e6-4d47-b913-d8105dc87455','分类','7',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,7,1,0,0,datetime('now','localtime'),datetime('now','localtime')),
(53,0,'b49c04b7-1a10-4c89-b69e-679fb66bdb11','设置','8',12,'3bc8cfe9-2881-4344-82f6-645e9f2af24d',1,8,1,0,0,datetime('now','localtime'),datetime('now','localtime'));
UPDATE Dic SET PDICGUID=(SELECT p.DICGUID FROM Dic p WHERE p.ID=Dic.PID) WHERE PID>0;

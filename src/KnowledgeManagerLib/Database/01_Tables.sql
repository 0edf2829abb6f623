-- 知识库模块的表：列为库中 SQL 用到的列（名称大小写不敏感），代码不带 ID 插入的表用自增 ID
-- 日期一律 datetime；各种编号、键为 bigint

-- 知识文档（ID 为行号，KnowledgeID 为业务编号）
CREATE TABLE Knowledge_Document (
    ID bigint identity(1,1) primary key,
    KnowledgeID bigint NULL,
    KnowledgeCode nvarchar(50) NULL,
    KnowledgeCatalog bigint NULL,
    Title nvarchar(500) NULL,
    Keyword nvarchar(500) NULL,
    Content nvarchar(max) NULL,
    Summary nvarchar(max) NULL,
    TypeId bigint NULL,
    EditType varchar(50) NULL,
    FileID bigint NULL,
    Reply int NULL,
    PrecinctID bigint NULL,
    EffectiveBeginDate datetime NULL,
    EffectiveEndDate datetime NULL,
    KnowledgeStatus varchar(10) NULL,
    IsEffective int NULL,
    NoticeUserID varchar(4000) NULL,
    NoticeUserName nvarchar(4000) NULL,
    UserID bigint NULL,
    CreateDate datetime NULL,
    UpdateUserID bigint NULL,
    UpdateDate datetime NULL,
    IsDel bit NULL,
    DelUserID bigint NULL,
    DelTime datetime NULL
)

-- 文档/目录权限：Type 0 所有人、1 用户、2 部门、3 角色，ID 为对应的用户、部门或角色；Rights 1 查看、2 编辑、3 下载
CREATE TABLE Knowledge_UserRight (
    KnowledgeID bigint NULL,
    DirID bigint NULL,
    CID bigint NULL,
    Type int NULL,
    ID bigint NULL,
    Rights int NULL
)

-- 阅读统计：每个用户每个文档一行
CREATE TABLE Knowledge_BrowseStat (
    KnowledgeID bigint NULL,
    UserID bigint NULL,
    ReadCount int NULL
)

CREATE TABLE Knowledge_DocumentUser (
    ID bigint identity(1,1) primary key,
    KnowledgeID bigint NULL,
    UserID bigint NULL,
    Type int NULL,
    ShareStep varchar(50) NULL
)

-- 目录：AncestorID 为祖先路径，如 '|1|5|'（根目录为 '|'）
CREATE TABLE System_Directory (
    DirID bigint NULL,
    DirName nvarchar(100) NULL,
    AncestorID varchar(1000) NULL,
    AncestorName nvarchar(2000) NULL,
    Type int NULL
)

CREATE TABLE System_Users (
    UserID bigint NULL,
    UserName nvarchar(50) NULL,
    DepartmentID bigint NULL
)

-- ID 只被 ProjectProduct.GetByQuery 用来连接 CRM_HouseInfo.DepartmentID，其余处都用 DepartmentID
CREATE TABLE System_Department (
    ID bigint NULL,
    DepartmentID bigint NULL,
    DepartmentName nvarchar(100) NULL,
    AncestorID varchar(1000) NULL
)

CREATE TABLE System_Roles (
    RoleID bigint NULL,
    RoleName nvarchar(100) NULL
)

CREATE TABLE System_RoleUser (
    RoleID bigint NULL,
    UserID bigint NULL
)

CREATE TABLE System_File (
    ID bigint identity(1,1) primary key,
    FileID bigint NULL,
    FileName nvarchar(200) NULL,
    URL nvarchar(500) NULL,
    OrderNo int NULL
)

CREATE TABLE Office_ReadLog (
    CID bigint NULL,
    DataTable varchar(50) NULL,
    ReadUserID bigint NULL
)

CREATE TABLE Office_Comment (
    CID bigint NULL,
    TableName varchar(50) NULL
)

CREATE TABLE CRM_HouseInfo (
    ID bigint NULL,
    ResID bigint NULL,
    ResName nvarchar(200) NULL,
    DepartmentID bigint NULL
)

CREATE TABLE CRM_Area2Company (
    StandardNameID bigint NULL,
    CompanyID bigint NULL,
    ProjectManagerID bigint NULL,
    InfoManagerID bigint NULL
)

-- 项目产品
CREATE TABLE Knowledge_ProjectProduct (
    ID bigint identity(1,1) primary key,
    ProjectHouseID bigint NULL,
    ProjectName nvarchar(200) NULL,
    CityID bigint NULL,
    CityName nvarchar(50) NULL,
    LayoutChartImageFileID bigint NULL,
    RenderingsImageFileID bigint NULL,
    TrafficImageFileID bigint NULL,
    RealImageFileID bigint NULL,
    ModelImageFileID bigint NULL,
    SupportingImageFileID bigint NULL,
    ProjectImageFileID bigint NULL,
    Baidu_LatLng varchar(100) NULL,
    InsertUserID bigint NULL,
    UpdateUserID bigint NULL
)

-- 项目销售情况
CREATE TABLE Knowledge_ProjectProductSales (
    ID bigint identity(1,1) primary key,
    ProjectProductID bigint NULL,
    BlockInProject nvarchar(200) NULL,
    GroupInProject nvarchar(200) NULL,
    BuildingInGroup nvarchar(200) NULL,
    PropertyCategory nvarchar(200) NULL,
    ProductProperty nvarchar(200) NULL,
    MainRoomDesigning nvarchar(200) NULL,
    MinPrice decimal(18,2) NULL,
    AvgPrice decimal(18,2) NULL,
    SaleStatus nvarchar(200) NULL,
    PropertyPrice decimal(18,2) NULL,
    DeliveryStandard nvarchar(200) NULL,
    Progress nvarchar(200) NULL,
    OpenDate datetime NULL,
    DeliveryDate datetime NULL
)

-- 项目动销情况
CREATE TABLE Knowledge_ProjectProductProgress (
    ID bigint identity(1,1) primary key,
    ProjectProductID bigint NULL,
    ProgressDate datetime NULL,
    Content nvarchar(max) NULL
)

-- 分类与文档的关联（DocumentID 为 Knowledge_Document.ID）
CREATE TABLE Wygl_Build_BuildClassDocument (
    ID bigint identity(1,1) primary key,
    ClassID bigint NULL,
    DocumentID bigint NULL,
    DocumentType int NULL
)

CREATE TABLE Wygl_Equip_EquipClassDocument (
    ID bigint identity(1,1) primary key,
    ClassID bigint NULL,
    DocumentID bigint NULL,
    DocumentType int NULL
)

-- 分类权限：PermissionType 1 用户、2 部门、3 角色
CREATE TABLE Wygl_Build_BuildClassPermission (
    ID bigint identity(1,1) primary key,
    ClassID bigint NULL,
    PermissionID bigint NULL,
    PermissionType int NULL,
    PermissionLayer int NULL
)

CREATE TABLE Wygl_Equip_EquipClassPermission (
    ID bigint identity(1,1) primary key,
    ClassID bigint NULL,
    PermissionID bigint NULL,
    PermissionType int NULL,
    PermissionLayer int NULL
)

-- 设备分类树
CREATE TABLE Wygl_Equip_EquipClass (
    ID bigint NULL,
    ParentID bigint NULL
)
GO

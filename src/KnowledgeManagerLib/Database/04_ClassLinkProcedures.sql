-- 物业分类（Build、Equip 两套表，同一设计）与文档、权限的关联，及项目产品的销售、动销保存
-- 文档为 TypeId = @DocumentType 的 Knowledge_Document 行，关联表的 DocumentID 为 Knowledge_Document.ID
-- 用户可见的文档同 03_KnowledgeProcedures.sql 的规则

-- ===== Build =====

-- 分类 @ID 关联的文档，ID 为关联行的 ID（删除时用）
CREATE PROCEDURE Wygl_Build_Build_GetByQueryCatalogDocumentRight
    @ID bigint
AS
BEGIN
    SELECT L.ID, L.ClassID, L.DocumentID, L.DocumentType, D.KnowledgeID, D.KnowledgeCode, D.Title
    FROM Wygl_Build_BuildClassDocument L
    INNER JOIN Knowledge_Document D ON D.ID = L.DocumentID
    WHERE L.ClassID = @ID
        AND ISNULL(D.IsDel, 0) = 0
    ORDER BY L.ID
END
GO

-- 该类型的全部文档
CREATE PROCEDURE Wygl_Build_Build_GetByQueryDocument
    @DocumentType int
AS
BEGIN
    SELECT D.ID, D.KnowledgeID, D.KnowledgeCode, D.Title, D.KnowledgeCatalog, C.DirName, D.TypeId,
        D.UserID, U.UserName, D.CreateDate
    FROM Knowledge_Document D
    LEFT JOIN System_Users U ON D.UserID = U.UserID
    LEFT JOIN System_Directory C ON D.KnowledgeCatalog = C.DirID
    WHERE D.TypeId = @DocumentType
        AND ISNULL(D.IsDel, 0) = 0
    ORDER BY D.CreateDate DESC, D.ID DESC
END
GO

-- 该类型中用户可见的文档，@strWhere 接在 WHERE 1=1 之后（派生表 A，列同 Knowledge_Document，另有 UserName、DirName）
CREATE PROCEDURE Wygl_Build_Build_GetByQueryChoiceDocument
    @strWhere nvarchar(max) = NULL,
    @DocumentType int,
    @UserID bigint
AS
BEGIN
    DECLARE @uid varchar(20), @who nvarchar(max), @vis nvarchar(max), @sql nvarchar(max)
    SET @uid = CONVERT(varchar(20), ISNULL(@UserID, 0))
    SET @who = N'(R.Type = 0 OR (R.Type = 1 AND R.ID = ' + @uid
        + N') OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = ' + @uid
        + N')) OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = ' + @uid + N')))'
    SET @vis = N'(K.UserID = ' + @uid
    SET @vis = @vis + N' OR K.KnowledgeID IN (SELECT R.KnowledgeID FROM Knowledge_UserRight R WHERE R.KnowledgeID > 0 AND ' + @who + N')'
    SET @vis = @vis + N' OR K.KnowledgeCatalog IN (SELECT S.DirID FROM System_Directory S INNER JOIN Knowledge_UserRight R'
    SET @vis = @vis + N' ON ''|'' + ISNULL(S.AncestorID, '''') + CONVERT(varchar(20), S.DirID) + ''|'' LIKE ''%|'' + CONVERT(varchar(20), R.DirID) + ''|%'''
    SET @vis = @vis + N' WHERE R.DirID > 0 AND ' + @who + N'))'

    SET @sql = N'SELECT A.ID, A.KnowledgeID, A.KnowledgeCode, A.Title, A.KnowledgeCatalog, A.DirName, A.TypeId,'
    SET @sql = @sql + N' A.UserID, A.UserName, A.CreateDate'
    SET @sql = @sql + N' FROM (SELECT K.*, U.UserName, C.DirName FROM Knowledge_Document K'
    SET @sql = @sql + N' LEFT JOIN System_Users U ON K.UserID = U.UserID'
    SET @sql = @sql + N' LEFT JOIN System_Directory C ON K.KnowledgeCatalog = C.DirID'
    SET @sql = @sql + N' WHERE ISNULL(K.IsDel, 0) = 0 AND K.TypeId = ' + CONVERT(varchar(20), ISNULL(@DocumentType, 0))
    SET @sql = @sql + N' AND ' + @vis + N') A'
    SET @sql = @sql + N' WHERE 1=1 ' + ISNULL(@strWhere, N'') + N'
 ORDER BY A.CreateDate DESC, A.ID DESC'
    EXEC(@sql)
END
GO

-- 把逗号列表中的文档关联到分类，已关联的不重复
CREATE PROCEDURE Wygl_Build_Build_DocumentClassRightAdd
    @ClassID bigint,
    @DocumentIDs varchar(2000),
    @DocumentType int,
    @UserID bigint = NULL
AS
BEGIN
    INSERT INTO Wygl_Build_BuildClassDocument (ClassID, DocumentID, DocumentType)
    SELECT @ClassID, D.ID, @DocumentType
    FROM Knowledge_Document D
    WHERE D.ID IN (SELECT CONVERT(bigint, F1) AS ID FROM dbo.f_splitstr(REPLACE(@DocumentIDs, '''', ''), ','))
        AND D.TypeId = @DocumentType
        AND ISNULL(D.IsDel, 0) = 0
        AND NOT EXISTS (SELECT 1 FROM Wygl_Build_BuildClassDocument L
            WHERE L.ClassID = @ClassID AND L.DocumentID = D.ID)
    ORDER BY D.ID
END
GO

-- 分类 @ID 的权限，ID 为权限行的 ID（删除时用），PermissionName 为用户、部门或角色的名称
CREATE PROCEDURE Wygl_Build_Build_GetByQueryCatalogPermissionRight
    @ID bigint
AS
BEGIN
    SELECT P.ID, P.ClassID, P.PermissionID, P.PermissionType, P.PermissionLayer,
        CASE WHEN P.PermissionType = 1 THEN U.UserName
            WHEN P.PermissionType = 2 THEN T.DepartmentName
            WHEN P.PermissionType = 3 THEN R.RoleName END AS PermissionName
    FROM Wygl_Build_BuildClassPermission P
    LEFT JOIN System_Users U ON P.PermissionType = 1 AND U.UserID = P.PermissionID
    LEFT JOIN System_Department T ON P.PermissionType = 2 AND T.DepartmentID = P.PermissionID
    LEFT JOIN System_Roles R ON P.PermissionType = 3 AND R.RoleID = P.PermissionID
    WHERE P.ClassID = @ID
    ORDER BY P.ID
END
GO

-- 把逗号列表中的用户、部门或角色加为分类的权限，已有的（同类型、同层级）不重复
CREATE PROCEDURE Wygl_Build_Build_PermissionClassRightAdd
    @ClassID bigint,
    @PermissionIDs varchar(2000),
    @PermissionType int,
    @UserID bigint = NULL,
    @PermissionLayer int = NULL
AS
BEGIN
    INSERT INTO Wygl_Build_BuildClassPermission (ClassID, PermissionID, PermissionType, PermissionLayer)
    SELECT DISTINCT @ClassID, P.PermissionID, @PermissionType, @PermissionLayer
    FROM (SELECT CONVERT(bigint, F1) AS PermissionID
        FROM dbo.f_splitstr(REPLACE(@PermissionIDs, '''', ''), ',')) P
    WHERE NOT EXISTS (SELECT 1 FROM Wygl_Build_BuildClassPermission E
        WHERE E.ClassID = @ClassID
            AND E.PermissionID = P.PermissionID
            AND E.PermissionType = @PermissionType
            AND ISNULL(E.PermissionLayer, 0) = ISNULL(@PermissionLayer, 0))
END
GO

-- ===== Equip =====

CREATE PROCEDURE Wygl_Equip_Equip_GetByQueryCatalogDocumentRight
    @ID bigint
AS
BEGIN
    SELECT L.ID, L.ClassID, L.DocumentID, L.DocumentType, D.KnowledgeID, D.KnowledgeCode, D.Title
    FROM Wygl_Equip_EquipClassDocument L
    INNER JOIN Knowledge_Document D ON D.ID = L.DocumentID
    WHERE L.ClassID = @ID
        AND ISNULL(D.IsDel, 0) = 0
    ORDER BY L.ID
END
GO

CREATE PROCEDURE Wygl_Equip_Equip_GetByQueryDocument
    @DocumentType int
AS
BEGIN
    SELECT D.ID, D.KnowledgeID, D.KnowledgeCode, D.Title, D.KnowledgeCatalog, C.DirName, D.TypeId,
        D.UserID, U.UserName, D.CreateDate
    FROM Knowledge_Document D
    LEFT JOIN System_Users U ON D.UserID = U.UserID
    LEFT JOIN System_Directory C ON D.KnowledgeCatalog = C.DirID
    WHERE D.TypeId = @DocumentType
        AND ISNULL(D.IsDel, 0) = 0
    ORDER BY D.CreateDate DESC, D.ID DESC
END
GO

CREATE PROCEDURE Wygl_Equip_Equip_GetByQueryChoiceDocument
    @strWhere nvarchar(max) = NULL,
    @DocumentType int,
    @UserID bigint
AS
BEGIN
    DECLARE @uid varchar(20), @who nvarchar(max), @vis nvarchar(max), @sql nvarchar(max)
    SET @uid = CONVERT(varchar(20), ISNULL(@UserID, 0))
    SET @who = N'(R.Type = 0 OR (R.Type = 1 AND R.ID = ' + @uid
        + N') OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = ' + @uid
        + N')) OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = ' + @uid + N')))'
    SET @vis = N'(K.UserID = ' + @uid
    SET @vis = @vis + N' OR K.KnowledgeID IN (SELECT R.KnowledgeID FROM Knowledge_UserRight R WHERE R.KnowledgeID > 0 AND ' + @who + N')'
    SET @vis = @vis + N' OR K.KnowledgeCatalog IN (SELECT S.DirID FROM System_Directory S INNER JOIN Knowledge_UserRight R'
    SET @vis = @vis + N' ON ''|'' + ISNULL(S.AncestorID, '''') + CONVERT(varchar(20), S.DirID) + ''|'' LIKE ''%|'' + CONVERT(varchar(20), R.DirID) + ''|%'''
    SET @vis = @vis + N' WHERE R.DirID > 0 AND ' + @who + N'))'

    SET @sql = N'SELECT A.ID, A.KnowledgeID, A.KnowledgeCode, A.Title, A.KnowledgeCatalog, A.DirName, A.TypeId,'
    SET @sql = @sql + N' A.UserID, A.UserName, A.CreateDate'
    SET @sql = @sql + N' FROM (SELECT K.*, U.UserName, C.DirName FROM Knowledge_Document K'
    SET @sql = @sql + N' LEFT JOIN System_Users U ON K.UserID = U.UserID'
    SET @sql = @sql + N' LEFT JOIN System_Directory C ON K.KnowledgeCatalog = C.DirID'
    SET @sql = @sql + N' WHERE ISNULL(K.IsDel, 0) = 0 AND K.TypeId = ' + CONVERT(varchar(20), ISNULL(@DocumentType, 0))
    SET @sql = @sql + N' AND ' + @vis + N') A'
    SET @sql = @sql + N' WHERE 1=1 ' + ISNULL(@strWhere, N'') + N'
 ORDER BY A.CreateDate DESC, A.ID DESC'
    EXEC(@sql)
END
GO

CREATE PROCEDURE Wygl_Equip_Equip_DocumentClassRightAdd
    @ClassID bigint,
    @DocumentIDs varchar(2000),
    @DocumentType int,
    @UserID bigint = NULL
AS
BEGIN
    INSERT INTO Wygl_Equip_EquipClassDocument (ClassID, DocumentID, DocumentType)
    SELECT @ClassID, D.ID, @DocumentType
    FROM Knowledge_Document D
    WHERE D.ID IN (SELECT CONVERT(bigint, F1) AS ID FROM dbo.f_splitstr(REPLACE(@DocumentIDs, '''', ''), ','))
        AND D.TypeId = @DocumentType
        AND ISNULL(D.IsDel, 0) = 0
        AND NOT EXISTS (SELECT 1 FROM Wygl_Equip_EquipClassDocument L
            WHERE L.ClassID = @ClassID AND L.DocumentID = D.ID)
    ORDER BY D.ID
END
GO

CREATE PROCEDURE Wygl_Equip_Equip_GetByQueryCatalogPermissionRight
    @ID bigint
AS
BEGIN
    SELECT P.ID, P.ClassID, P.PermissionID, P.PermissionType, P.PermissionLayer,
        CASE WHEN P.PermissionType = 1 THEN U.UserName
            WHEN P.PermissionType = 2 THEN T.DepartmentName
            WHEN P.PermissionType = 3 THEN R.RoleName END AS PermissionName
    FROM Wygl_Equip_EquipClassPermission P
    LEFT JOIN System_Users U ON P.PermissionType = 1 AND U.UserID = P.PermissionID
    LEFT JOIN System_Department T ON P.PermissionType = 2 AND T.DepartmentID = P.PermissionID
    LEFT JOIN System_Roles R ON P.PermissionType = 3 AND R.RoleID = P.PermissionID
    WHERE P.ClassID = @ID
    ORDER BY P.ID
END
GO

-- 加到分类及其全部子分类（Wygl_Equip_EquipClass.ParentID），与 EquipPermissionClassRight.delete 对应
CREATE PROCEDURE Wygl_Equip_Equip_PermissionClassRightAdd
    @ClassID bigint,
    @PermissionIDs varchar(2000),
    @PermissionType int,
    @UserID bigint = NULL,
    @PermissionLayer int = NULL
AS
BEGIN
    -- 子分类（递归），再加上分类本身
    WITH cte (ID) AS (
        SELECT C.ID FROM Wygl_Equip_EquipClass C WHERE C.ParentID = @ClassID
        UNION ALL
        SELECT B.ID FROM Wygl_Equip_EquipClass B INNER JOIN cte ON B.ParentID = cte.ID
    )
    SELECT cte.ID INTO #Class FROM cte
    INSERT INTO #Class (ID) VALUES (@ClassID)

    INSERT INTO Wygl_Equip_EquipClassPermission (ClassID, PermissionID, PermissionType, PermissionLayer)
    SELECT DISTINCT C.ID, P.PermissionID, @PermissionType, @PermissionLayer
    FROM #Class C
    INNER JOIN (SELECT CONVERT(bigint, F1) AS PermissionID
        FROM dbo.f_splitstr(REPLACE(@PermissionIDs, '''', ''), ',')) P ON 1 = 1
    WHERE NOT EXISTS (SELECT 1 FROM Wygl_Equip_EquipClassPermission E
        WHERE E.ClassID = C.ID
            AND E.PermissionID = P.PermissionID
            AND E.PermissionType = @PermissionType
            AND ISNULL(E.PermissionLayer, 0) = ISNULL(@PermissionLayer, 0))

    DROP TABLE #Class
END
GO

-- ===== 项目产品 =====

-- 用 @ProjectProductSalesSaveStr 替换项目的销售情况：行以 '§' 分隔，字段以 '±' 分隔，依次为
-- BlockInProject, GroupInProject, BuildingInGroup, PropertyCategory, ProductProperty, MainRoomDesigning,
-- MinPrice, AvgPrice, SaleStatus, PropertyPrice, DeliveryStandard, Progress, OpenDate, DeliveryDate；空字段为 NULL
CREATE PROCEDURE Knowledge_ProjectProductSalesUpdate
    @ProjectProductID bigint,
    @ProjectProductSalesSaveStr nvarchar(max) = NULL
AS
BEGIN
    DECLARE @rest nvarchar(max), @row nvarchar(max), @p int, @r int, @n int
    CREATE TABLE #Field (RowNo int, FieldNo int, Value nvarchar(max))

    -- 拆成 (行号, 字段号, 值)
    SET @rest = ISNULL(@ProjectProductSalesSaveStr, N'')
    SET @r = 0
    WHILE LEN(@rest) > 0
    BEGIN
        SET @p = CHARINDEX(N'§', @rest)
        IF @p = 0
            SET @p = LEN(@rest) + 1
        SET @row = LEFT(@rest, @p - 1)
        SET @rest = SUBSTRING(@rest, @p + 1, LEN(@rest))
        IF LEN(REPLACE(@row, N'±', N'')) > 0
        BEGIN
            SET @r = @r + 1
            SET @n = 0
            SET @row = @row + N'±'
            WHILE CHARINDEX(N'±', @row) > 0
            BEGIN
                SET @p = CHARINDEX(N'±', @row)
                SET @n = @n + 1
                INSERT INTO #Field (RowNo, FieldNo, Value)
                VALUES (@r, @n, NULLIF(LTRIM(RTRIM(LEFT(@row, @p - 1))), N''))
                SET @row = SUBSTRING(@row, @p + 1, LEN(@row))
            END
        END
    END

    DELETE FROM Knowledge_ProjectProductSales WHERE ProjectProductID = @ProjectProductID

    INSERT INTO Knowledge_ProjectProductSales (ProjectProductID, BlockInProject, GroupInProject, BuildingInGroup,
        PropertyCategory, ProductProperty, MainRoomDesigning, MinPrice, AvgPrice, SaleStatus, PropertyPrice,
        DeliveryStandard, Progress, OpenDate, DeliveryDate)
    SELECT @ProjectProductID,
        MAX(CASE WHEN FieldNo = 1 THEN Value END),
        MAX(CASE WHEN FieldNo = 2 THEN Value END),
        MAX(CASE WHEN FieldNo = 3 THEN Value END),
        MAX(CASE WHEN FieldNo = 4 THEN Value END),
        MAX(CASE WHEN FieldNo = 5 THEN Value END),
        MAX(CASE WHEN FieldNo = 6 THEN Value END),
        CONVERT(decimal(18, 2), MAX(CASE WHEN FieldNo = 7 THEN Value END)),
        CONVERT(decimal(18, 2), MAX(CASE WHEN FieldNo = 8 THEN Value END)),
        MAX(CASE WHEN FieldNo = 9 THEN Value END),
        CONVERT(decimal(18, 2), MAX(CASE WHEN FieldNo = 10 THEN Value END)),
        MAX(CASE WHEN FieldNo = 11 THEN Value END),
        MAX(CASE WHEN FieldNo = 12 THEN Value END),
        CONVERT(datetime, MAX(CASE WHEN FieldNo = 13 THEN Value END)),
        CONVERT(datetime, MAX(CASE WHEN FieldNo = 14 THEN Value END))
    FROM #Field
    GROUP BY RowNo
    ORDER BY RowNo

    DROP TABLE #Field
END
GO

-- 用 @ProjectProgressSaveStr 替换项目的动销情况：格式同上，字段依次为 ProgressDate, Content
CREATE PROCEDURE Knowledge_ProjectProgressUpdate
    @ProjectProductID bigint,
    @ProjectProgressSaveStr nvarchar(max) = NULL
AS
BEGIN
    DECLARE @rest nvarchar(max), @row nvarchar(max), @p int, @r int, @n int
    CREATE TABLE #Field (RowNo int, FieldNo int, Value nvarchar(max))

    SET @rest = ISNULL(@ProjectProgressSaveStr, N'')
    SET @r = 0
    WHILE LEN(@rest) > 0
    BEGIN
        SET @p = CHARINDEX(N'§', @rest)
        IF @p = 0
            SET @p = LEN(@rest) + 1
        SET @row = LEFT(@rest, @p - 1)
        SET @rest = SUBSTRING(@rest, @p + 1, LEN(@rest))
        IF LEN(REPLACE(@row, N'±', N'')) > 0
        BEGIN
            SET @r = @r + 1
            SET @n = 0
            SET @row = @row + N'±'
            WHILE CHARINDEX(N'±', @row) > 0
            BEGIN
                SET @p = CHARINDEX(N'±', @row)
                SET @n = @n + 1
                INSERT INTO #Field (RowNo, FieldNo, Value)
                VALUES (@r, @n, NULLIF(LTRIM(RTRIM(LEFT(@row, @p - 1))), N''))
                SET @row = SUBSTRING(@row, @p + 1, LEN(@row))
            END
        END
    END

    DELETE FROM Knowledge_ProjectProductProgress WHERE ProjectProductID = @ProjectProductID

    INSERT INTO Knowledge_ProjectProductProgress (ProjectProductID, ProgressDate, Content)
    SELECT @ProjectProductID,
        CONVERT(datetime, MAX(CASE WHEN FieldNo = 1 THEN Value END)),
        MAX(CASE WHEN FieldNo = 2 THEN Value END)
    FROM #Field
    GROUP BY RowNo
    ORDER BY RowNo

    DROP TABLE #Field
END
GO

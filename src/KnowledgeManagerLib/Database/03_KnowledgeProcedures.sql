-- 知识文档的存储过程
-- 用户可见的文档（同 KnowledgeDocument.queryDocument / getUserRight）：用户创建的，或 Knowledge_UserRight
-- 在文档（KnowledgeID）上、或在其目录及祖先目录（DirID）上授权给所有人（Type 0）、该用户（1）、
-- 其部门（2）或其角色（3）的。IsDel = 1 的文档一律不出现。
-- 目录路径比较时在 AncestorID 前补 '|'，根目录的 AncestorID 为 '' 或 '|' 都能匹配。

-- 首页：用户可见的最新十个文档
CREATE PROCEDURE Office_Knowledge_HomePage
    @UserID bigint
AS
BEGIN
    SELECT TOP 10 D.*, U.UserName AS CreateUserName, C.DirName
    FROM Knowledge_Document D
    LEFT JOIN System_Users U ON D.UserID = U.UserID
    LEFT JOIN System_Directory C ON D.KnowledgeCatalog = C.DirID
    WHERE ISNULL(D.IsDel, 0) = 0
        AND (D.UserID = @UserID
            OR D.KnowledgeID IN (SELECT R.KnowledgeID FROM Knowledge_UserRight R
                WHERE R.KnowledgeID > 0
                    AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
                        OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
                        OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID))))
            OR D.KnowledgeCatalog IN (SELECT S.DirID FROM System_Directory S
                INNER JOIN Knowledge_UserRight R
                    ON '|' + ISNULL(S.AncestorID, '') + CONVERT(varchar(20), S.DirID) + '|' LIKE '%|' + CONVERT(varchar(20), R.DirID) + '|%'
                WHERE R.DirID > 0
                    AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
                        OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
                        OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID)))))
    ORDER BY D.CreateDate DESC, D.ID DESC
END
GO

-- 知识库查询：第一个结果为文档（列供 DocumentEntity 读取），第二个结果为文档数
-- @IsMy = 1（管理员）时不按权限过滤；@RID 为 FormatIN 生成的 '12','15' 形式的 ID 列表
CREATE PROCEDURE HR_Knowledge_Query
    @UserID bigint = NULL,
    @IsMy int = NULL,
    @Title nvarchar(500) = NULL,
    @Begin datetime = NULL,
    @End datetime = NULL,
    @Users varchar(4000) = NULL,
    @UpdateUserID bigint = NULL,
    @DirID bigint = NULL,
    @RID varchar(max) = NULL
AS
BEGIN
    CREATE TABLE #Doc (ID bigint)

    INSERT INTO #Doc (ID)
    SELECT D.ID
    FROM Knowledge_Document D
    WHERE ISNULL(D.IsDel, 0) = 0
        AND (ISNULL(@IsMy, 0) = 1
            OR D.UserID = @UserID
            OR D.KnowledgeID IN (SELECT R.KnowledgeID FROM Knowledge_UserRight R
                WHERE R.KnowledgeID > 0
                    AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
                        OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
                        OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID))))
            OR D.KnowledgeCatalog IN (SELECT S.DirID FROM System_Directory S
                INNER JOIN Knowledge_UserRight R
                    ON '|' + ISNULL(S.AncestorID, '') + CONVERT(varchar(20), S.DirID) + '|' LIKE '%|' + CONVERT(varchar(20), R.DirID) + '|%'
                WHERE R.DirID > 0
                    AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
                        OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
                        OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID)))))
        AND (ISNULL(@Title, '') = '' OR D.Title LIKE '%' + @Title + '%')
        AND (@Begin IS NULL OR DATEDIFF(day, @Begin, D.CreateDate) >= 0)
        AND (@End IS NULL OR DATEDIFF(day, D.CreateDate, @End) >= 0)
        AND (ISNULL(@Users, '') = '' OR D.UserID IN (SELECT CONVERT(bigint, F1) AS ID FROM dbo.f_splitstr(@Users, ',')))
        AND (@UpdateUserID IS NULL OR D.UpdateUserID = @UpdateUserID)
        AND (ISNULL(@DirID, 0) = 0 OR D.KnowledgeCatalog IN (SELECT S.DirID FROM System_Directory S
            WHERE '|' + ISNULL(S.AncestorID, '') + CONVERT(varchar(20), S.DirID) + '|' LIKE '%|' + CONVERT(varchar(20), @DirID) + '|%'))
        AND (ISNULL(@RID, '') = '' OR D.ID IN (SELECT CONVERT(bigint, F1) AS ID FROM dbo.f_splitstr(REPLACE(@RID, '''', ''), ',')))

    SELECT D.ID,
        D.KnowledgeCode AS DocCode,
        D.Title,
        D.Content,
        CONVERT(varchar(20), D.PrecinctID) AS PrecinctID,
        H.ResName AS PrecinctName,
        CONVERT(int, D.KnowledgeCatalog) AS ClassID,
        C.DirName AS ClassName,
        D.NoticeUserName AS ChiefRelateUserName,
        T.DepartmentName AS SendOrg,
        U.UserName AS SendUserName,
        D.CreateDate AS SendDate,
        D.CreateDate,
        ISNULL(B.ReadCount, 0) AS ReadCount,
        ISNULL(M.CommentNum, 0) AS CommentNum,
        ISNULL(B.ReadNum, 0) AS ReadNum,
        ISNULL(Y.MyReadNum, 0) AS MyReadNum,
        D.Summary AS ZhaiYao,
        D.KnowledgeID,
        D.KnowledgeCode,
        D.KnowledgeCatalog,
        D.TypeId,
        D.FileID,
        D.Keyword,
        D.UserID,
        D.UpdateUserID,
        D.UpdateDate
    FROM #Doc X
    INNER JOIN Knowledge_Document D ON D.ID = X.ID
    LEFT JOIN System_Users U ON D.UserID = U.UserID
    LEFT JOIN System_Department T ON U.DepartmentID = T.DepartmentID
    LEFT JOIN System_Directory C ON D.KnowledgeCatalog = C.DirID
    LEFT JOIN CRM_HouseInfo H ON H.ID = D.PrecinctID
    LEFT JOIN (SELECT KnowledgeID, COUNT(*) AS ReadCount, SUM(ISNULL(ReadCount, 0)) AS ReadNum
        FROM Knowledge_BrowseStat GROUP BY KnowledgeID) B ON B.KnowledgeID = D.KnowledgeID
    LEFT JOIN (SELECT KnowledgeID, SUM(ISNULL(ReadCount, 0)) AS MyReadNum
        FROM Knowledge_BrowseStat WHERE UserID = @UserID GROUP BY KnowledgeID) Y ON Y.KnowledgeID = D.KnowledgeID
    LEFT JOIN (SELECT CID, COUNT(*) AS CommentNum
        FROM Office_Comment WHERE TableName = 'Knowledge_Document' GROUP BY CID) M ON M.CID = D.ID
    ORDER BY D.CreateDate DESC, D.ID DESC

    SELECT COUNT(*) AS TotalCount FROM #Doc

    DROP TABLE #Doc
END
GO

-- 每个目录：用户可见的文档数，及其中用户读过的数
CREATE PROCEDURE Office_Knowledge_DirctoryReadCount
    @UserID bigint
AS
BEGIN
    SELECT S.DirID, S.DirName, S.AncestorID,
        ISNULL(G.DocCount, 0) AS DocCount,
        ISNULL(G.ReadCount, 0) AS ReadCount
    FROM System_Directory S
    LEFT JOIN (
        SELECT D.KnowledgeCatalog, COUNT(*) AS DocCount, COUNT(B.KnowledgeID) AS ReadCount
        FROM Knowledge_Document D
        LEFT JOIN (SELECT KnowledgeID FROM Knowledge_BrowseStat
            WHERE UserID = @UserID AND ReadCount > 0 GROUP BY KnowledgeID) B ON B.KnowledgeID = D.KnowledgeID
        WHERE ISNULL(D.IsDel, 0) = 0
            AND (D.UserID = @UserID
                OR D.KnowledgeID IN (SELECT R.KnowledgeID FROM Knowledge_UserRight R
                    WHERE R.KnowledgeID > 0
                        AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
                            OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
                            OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID))))
                OR D.KnowledgeCatalog IN (SELECT A.DirID FROM System_Directory A
                    INNER JOIN Knowledge_UserRight R
                        ON '|' + ISNULL(A.AncestorID, '') + CONVERT(varchar(20), A.DirID) + '|' LIKE '%|' + CONVERT(varchar(20), R.DirID) + '|%'
                    WHERE R.DirID > 0
                        AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
                            OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
                            OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID)))))
        GROUP BY D.KnowledgeCatalog
    ) G ON G.KnowledgeCatalog = S.DirID
    ORDER BY S.AncestorID, S.DirID
END
GO

-- 目录 @DirctoryID 的直接子目录，再接其中用户创建的文档；@Condition 作用于文档（派生表 A，列同 Knowledge_Document）
-- 第 @CurrentPage 页（从 0 起），每页 @PageSize 行；第二个结果为总行数
CREATE PROCEDURE System_GetSubDirctoryAndMyDocument
    @UserID bigint,
    @DirctoryID bigint,
    @PageSize int,
    @CurrentPage int,
    @Condition nvarchar(max) = NULL
AS
BEGIN
    DECLARE @uid varchar(20), @did varchar(20), @first int, @last int
    DECLARE @sub nvarchar(max), @rows nvarchar(max), @sql nvarchar(max)
    SET @uid = CONVERT(varchar(20), ISNULL(@UserID, 0))
    SET @did = CONVERT(varchar(20), ISNULL(@DirctoryID, 0))
    SET @first = @PageSize * ISNULL(@CurrentPage, 0) + 1
    SET @last = @PageSize * (ISNULL(@CurrentPage, 0) + 1)

    -- 直接子目录：祖先路径以 |@DirctoryID| 结尾；目录 0 取根目录（路径中没有编号）
    IF ISNULL(@DirctoryID, 0) > 0
        SET @sub = N'''|'' + ISNULL(S.AncestorID, '''') LIKE ''%|' + @did + N'|'''
    ELSE
        SET @sub = N'REPLACE(REPLACE(ISNULL(S.AncestorID, ''''), ''|'', ''''), ''0'', '''') = '''''

    SET @rows = N'(SELECT 1 AS IsDirectory, S.DirID AS ID, NULL AS KnowledgeID, NULL AS KnowledgeCode,'
    SET @rows = @rows + N' S.DirName AS Title, ' + @did + N' AS KnowledgeCatalog, NULL AS TypeId, NULL AS FileID,'
    SET @rows = @rows + N' NULL AS UserID, NULL AS UserName, NULL AS CreateDate, NULL AS UpdateDate,'
    SET @rows = @rows + N' ROW_NUMBER() OVER (ORDER BY S.DirName, S.DirID) AS SortNo'
    SET @rows = @rows + N' FROM System_Directory S WHERE ' + @sub
    SET @rows = @rows + N' UNION ALL SELECT 0 AS IsDirectory, A.ID, A.KnowledgeID, A.KnowledgeCode,'
    SET @rows = @rows + N' A.Title, A.KnowledgeCatalog, A.TypeId, A.FileID,'
    SET @rows = @rows + N' A.UserID, A.UserName, A.CreateDate, A.UpdateDate,'
    SET @rows = @rows + N' ROW_NUMBER() OVER (ORDER BY A.CreateDate DESC, A.ID DESC) AS SortNo'
    SET @rows = @rows + N' FROM (SELECT K.*, U.UserName FROM Knowledge_Document K'
    SET @rows = @rows + N' LEFT JOIN System_Users U ON K.UserID = U.UserID'
    SET @rows = @rows + N' WHERE ISNULL(K.IsDel, 0) = 0 AND K.KnowledgeCatalog = ' + @did
    SET @rows = @rows + N' AND K.UserID = ' + @uid + N') A'
    SET @rows = @rows + N' WHERE 1=1 ' + ISNULL(@Condition, N'') + N'
) T'

    SET @sql = N'SELECT P.* FROM (SELECT ROW_NUMBER() OVER (ORDER BY T.IsDirectory DESC, T.SortNo) AS RowIndex, T.* FROM '
        + @rows + N') P WHERE P.RowIndex BETWEEN ' + CONVERT(varchar(20), @first)
        + N' AND ' + CONVERT(varchar(20), @last) + N' ORDER BY P.RowIndex'
    EXEC(@sql)

    SET @sql = N'SELECT COUNT(*) AS TotalCount FROM ' + @rows
    EXEC(@sql)
END
GO

-- 同上，文档为用户可见的
CREATE PROCEDURE System_GetSubDirctoryAndViewDocument
    @UserID bigint,
    @DirctoryID bigint,
    @PageSize int,
    @CurrentPage int,
    @Condition nvarchar(max) = NULL
AS
BEGIN
    DECLARE @uid varchar(20), @did varchar(20), @first int, @last int
    DECLARE @who nvarchar(max), @vis nvarchar(max), @sub nvarchar(max), @rows nvarchar(max), @sql nvarchar(max)
    SET @uid = CONVERT(varchar(20), ISNULL(@UserID, 0))
    SET @did = CONVERT(varchar(20), ISNULL(@DirctoryID, 0))
    SET @first = @PageSize * ISNULL(@CurrentPage, 0) + 1
    SET @last = @PageSize * (ISNULL(@CurrentPage, 0) + 1)

    -- 权限行 R 授予该用户：所有人、本人、本部门、本人角色
    SET @who = N'(R.Type = 0 OR (R.Type = 1 AND R.ID = ' + @uid
        + N') OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = ' + @uid
        + N')) OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = ' + @uid + N')))'
    -- 文档 K 对该用户可见
    SET @vis = N'(K.UserID = ' + @uid
    SET @vis = @vis + N' OR K.KnowledgeID IN (SELECT R.KnowledgeID FROM Knowledge_UserRight R WHERE R.KnowledgeID > 0 AND ' + @who + N')'
    SET @vis = @vis + N' OR K.KnowledgeCatalog IN (SELECT S.DirID FROM System_Directory S INNER JOIN Knowledge_UserRight R'
    SET @vis = @vis + N' ON ''|'' + ISNULL(S.AncestorID, '''') + CONVERT(varchar(20), S.DirID) + ''|'' LIKE ''%|'' + CONVERT(varchar(20), R.DirID) + ''|%'''
    SET @vis = @vis + N' WHERE R.DirID > 0 AND ' + @who + N'))'

    IF ISNULL(@DirctoryID, 0) > 0
        SET @sub = N'''|'' + ISNULL(S.AncestorID, '''') LIKE ''%|' + @did + N'|'''
    ELSE
        SET @sub = N'REPLACE(REPLACE(ISNULL(S.AncestorID, ''''), ''|'', ''''), ''0'', '''') = '''''

    SET @rows = N'(SELECT 1 AS IsDirectory, S.DirID AS ID, NULL AS KnowledgeID, NULL AS KnowledgeCode,'
    SET @rows = @rows + N' S.DirName AS Title, ' + @did + N' AS KnowledgeCatalog, NULL AS TypeId, NULL AS FileID,'
    SET @rows = @rows + N' NULL AS UserID, NULL AS UserName, NULL AS CreateDate, NULL AS UpdateDate,'
    SET @rows = @rows + N' ROW_NUMBER() OVER (ORDER BY S.DirName, S.DirID) AS SortNo'
    SET @rows = @rows + N' FROM System_Directory S WHERE ' + @sub
    SET @rows = @rows + N' UNION ALL SELECT 0 AS IsDirectory, A.ID, A.KnowledgeID, A.KnowledgeCode,'
    SET @rows = @rows + N' A.Title, A.KnowledgeCatalog, A.TypeId, A.FileID,'
    SET @rows = @rows + N' A.UserID, A.UserName, A.CreateDate, A.UpdateDate,'
    SET @rows = @rows + N' ROW_NUMBER() OVER (ORDER BY A.CreateDate DESC, A.ID DESC) AS SortNo'
    SET @rows = @rows + N' FROM (SELECT K.*, U.UserName FROM Knowledge_Document K'
    SET @rows = @rows + N' LEFT JOIN System_Users U ON K.UserID = U.UserID'
    SET @rows = @rows + N' WHERE ISNULL(K.IsDel, 0) = 0 AND K.KnowledgeCatalog = ' + @did
    SET @rows = @rows + N' AND ' + @vis + N') A'
    SET @rows = @rows + N' WHERE 1=1 ' + ISNULL(@Condition, N'') + N'
) T'

    SET @sql = N'SELECT P.* FROM (SELECT ROW_NUMBER() OVER (ORDER BY T.IsDirectory DESC, T.SortNo) AS RowIndex, T.* FROM '
        + @rows + N') P WHERE P.RowIndex BETWEEN ' + CONVERT(varchar(20), @first)
        + N' AND ' + CONVERT(varchar(20), @last) + N' ORDER BY P.RowIndex'
    EXEC(@sql)

    SET @sql = N'SELECT COUNT(*) AS TotalCount FROM ' + @rows
    EXEC(@sql)
END
GO

-- 用户在目录 @DirID 或其祖先目录上的编辑权（Rights = 2）行
CREATE PROCEDURE Office_Knowledge_DirRights
    @UserID bigint,
    @DirID bigint
AS
BEGIN
    SELECT R.KnowledgeID, R.DirID, R.CID, R.Type, R.ID, R.Rights
    FROM Knowledge_UserRight R
    WHERE R.DirID > 0
        AND R.Rights = 2
        AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
            OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
            OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID)))
        AND EXISTS (SELECT 1 FROM System_Directory S
            WHERE S.DirID = @DirID
                AND '|' + ISNULL(S.AncestorID, '') + CONVERT(varchar(20), S.DirID) + '|' LIKE '%|' + CONVERT(varchar(20), R.DirID) + '|%')
END
GO

-- 用户对文档 @ID（Knowledge_Document.ID）的权限行：文档上的、其目录及祖先目录上的；创建人另有一行 Rights = 2
CREATE PROCEDURE Office_Knowledge_DocumentRights
    @UserID bigint,
    @ID bigint
AS
BEGIN
    SELECT R.KnowledgeID, R.DirID, R.CID, R.Type, R.ID, R.Rights
    FROM Knowledge_Document D
    INNER JOIN Knowledge_UserRight R ON R.KnowledgeID = D.KnowledgeID
    WHERE D.ID = @ID
        AND ISNULL(D.IsDel, 0) = 0
        AND R.KnowledgeID > 0
        AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
            OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
            OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID)))
    UNION ALL
    SELECT R.KnowledgeID, R.DirID, R.CID, R.Type, R.ID, R.Rights
    FROM Knowledge_Document D
    INNER JOIN System_Directory S ON S.DirID = D.KnowledgeCatalog
    INNER JOIN Knowledge_UserRight R
        ON '|' + ISNULL(S.AncestorID, '') + CONVERT(varchar(20), S.DirID) + '|' LIKE '%|' + CONVERT(varchar(20), R.DirID) + '|%'
    WHERE D.ID = @ID
        AND ISNULL(D.IsDel, 0) = 0
        AND R.DirID > 0
        AND (R.Type = 0 OR (R.Type = 1 AND R.ID = @UserID)
            OR (R.Type = 2 AND R.ID IN (SELECT DepartmentID FROM System_Users WHERE UserID = @UserID))
            OR (R.Type = 3 AND R.ID IN (SELECT RoleID FROM System_RoleUser WHERE UserID = @UserID)))
    UNION ALL
    SELECT D.KnowledgeID, D.KnowledgeCatalog AS DirID, NULL AS CID, 1 AS Type, D.UserID AS ID, 2 AS Rights
    FROM Knowledge_Document D
    WHERE D.ID = @ID
        AND ISNULL(D.IsDel, 0) = 0
        AND D.UserID = @UserID
END
GO

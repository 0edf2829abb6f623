-- dbo.f_splitstr(@str, @split)：把 @str 按 @split 拆开，每项一行（列 F1），空串不出行
CREATE FUNCTION dbo.f_splitstr(@str nvarchar(max), @split nvarchar(10))
RETURNS TABLE
AS
RETURN
(
    WITH items (F1, Rest) AS
    (
        SELECT CAST(NULL AS nvarchar(max)), CAST(@str + @split AS nvarchar(max))
        UNION ALL
        SELECT CAST(LEFT(Rest, CHARINDEX(@split, Rest) - 1) AS nvarchar(max)),
            CAST(SUBSTRING(Rest, CHARINDEX(@split, Rest) + LEN(@split), LEN(Rest)) AS nvarchar(max))
        FROM items
        WHERE CHARINDEX(@split, Rest) > 0
    )
    SELECT LTRIM(RTRIM(F1)) AS F1 FROM items WHERE LTRIM(RTRIM(F1)) <> ''
)
GO

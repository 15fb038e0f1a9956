CREATE TABLE media (
    id bigint IDENTITY(1,1) PRIMARY KEY,
    description varchar(256),
    fileName varchar(128),
    fileContent varbinary(max)
)
GO

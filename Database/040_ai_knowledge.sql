-- Knowledge base, news, embeddings and AI models.
-- Written from the columns the code's SQL and table classes use. Apply in file order.

CREATE TABLE [dbo].[ArticleChunk] (
    [ArticleId] int NOT NULL,
    [ChunkId] int NOT NULL,
    [EmbeddingModelId] int NOT NULL,
    [Content] nvarchar(max) NULL,
    [ContentVector] vector(1536) NULL,
    [Time] datetime NULL,
    [EntityId] int NULL,
    [Similarity] float NULL,
    CONSTRAINT [PK_ArticleChunk] PRIMARY KEY ([ArticleId], [ChunkId], [EmbeddingModelId])
);
GO

CREATE TABLE [dbo].[ArticleHdSection] (
    [id] int IDENTITY(1,1) NOT NULL,
    [ArticleId] int NULL,
    [SectionId] int NULL,
    CONSTRAINT [PK_ArticleHdSection] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[ArticleLoc] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Annotation] nvarchar(400) NULL,
    [ArticleId] int NULL,
    [HtmlText] nvarchar(max) NULL,
    [LocaleId] int NULL,
    [Name] nvarchar(400) NULL,
    [Text] nvarchar(max) NULL,
    CONSTRAINT [PK_ArticleLoc] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ChatModel] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ModelName] nvarchar(400) NULL,
    [DeploymentName] nvarchar(400) NULL,
    [IsEnabled] bit NOT NULL DEFAULT 0,
    CONSTRAINT [PK_ChatModel] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ChatModelPrompt] (
    [ChatModelId] int NULL,
    [PromptId] int NULL,
    [Text] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[EmbeddingModel] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [ModelName] nvarchar(400) NULL,
    [DeploymentName] nvarchar(400) NULL,
    [Status] int NULL,
    CONSTRAINT [PK_EmbeddingModel] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ExternalArticle] (
    [Id] int IDENTITY(1,1) NOT NULL,
    [Name] nvarchar(400) NULL,
    [Annotation] nvarchar(400) NULL,
    [Modified] datetime NULL,
    [Url] nvarchar(400) NULL,
    [FileId] nvarchar(400) NULL,
    [FileName] nvarchar(400) NULL,
    [ModifiedTime] datetime NULL,
    [CTag] nvarchar(400) NULL,
    CONSTRAINT [PK_ExternalArticle] PRIMARY KEY ([Id])
);
GO

CREATE TABLE [dbo].[ExternalArticleChunk] (
    [ExternalArticleId] int NULL,
    [ChunkId] int NULL,
    [EmbeddingModelId] int NULL,
    [Content] nvarchar(max) NULL,
    [ContentVector] vector(1536) NULL
);
GO

CREATE TABLE [dbo].[KnowledgeFeedback] (
    [KnowledgeId] int NULL,
    [PersonId] int NULL,
    [Rating] bit NULL
);
GO

CREATE TABLE [dbo].[News] (
    [id] int IDENTITY(1,1) NOT NULL,
    [CreatedDate] datetime NULL,
    [Subject] nvarchar(400) NULL,
    [Important] bit NOT NULL DEFAULT 0,
    [PublishToTenants] bit NOT NULL DEFAULT 0,
    [Order] int NULL,
    [ShowToRequesters] bit NOT NULL DEFAULT 0,
    [ShowEndDate] datetime NULL,
    [CreatedByPersonId] int NULL,
    [LocaleId] int NULL,
    [HtmlText] nvarchar(max) NULL,
    [SentDate] datetime NULL,
    [NewsId] int NULL,
    [ProviderId] int NULL,
    [IsAutomaticallyTranslated] bit NOT NULL DEFAULT 0,
    [Text] nvarchar(max) NULL,
    CONSTRAINT [PK_News] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[NewsChunk] (
    [NewsId] int NULL,
    [ChunkId] int NULL,
    [Content] nvarchar(max) NULL,
    [EmbeddingModelId] int NULL,
    [ContentVector] vector(1536) NULL,
    [Time] datetime NULL
);
GO

CREATE TABLE [dbo].[NewsHdSection] (
    [HdSectionId] int NULL,
    [NewsId] int NULL
);
GO

CREATE TABLE [dbo].[NewsLoc] (
    [NewsId] int NULL,
    [Subject] nvarchar(400) NULL,
    [LocaleId] int NULL,
    [HtmlText] nvarchar(max) NULL,
    [sPerson] nvarchar(400) NULL,
    [Text] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[NewsRead] (
    [id] int IDENTITY(1,1) NOT NULL,
    [NewsId] int NULL,
    [PersonId] int NULL,
    [FirstDisplayed] datetime NULL,
    [TenantId] int NULL,
    CONSTRAINT [PK_NewsRead] PRIMARY KEY ([id])
);
GO

CREATE TABLE [dbo].[tArticle] (
    [iArticleId] int IDENTITY(1,1) NOT NULL,
    [Removed] datetime NULL,
    [LocaleId] int NULL,
    [sArticle] nvarchar(400) NULL,
    [mArticleAnnotation] nvarchar(max) NULL,
    [ModifierPersonId] int NULL,
    [Order] int NULL,
    [Published] datetime NULL,
    [dArticleCreated] datetime NULL,
    [dArticleModified] datetime NULL,
    [liArticleAuthorPersonId] int NULL,
    [HtmlArticleBinary] varbinary(max) NULL,
    [HtmlArticleBinaryExt] nvarchar(8) NULL,
    [mArticle] nvarchar(max) NULL,
    [HtmlArticle] nvarchar(max) NULL,
    CONSTRAINT [PK_tArticle] PRIMARY KEY ([iArticleId])
);
GO

CREATE TABLE [dbo].[tArticleKbSection] (
    [liArticleKbSectionArticleId] int NULL,
    [liArticleKbSectionKbSectionId] int NULL
);
GO

-- SMTP/POP接続設定テーブル (SQLite)
CREATE TABLE IF NOT EXISTS "SMTPConnectionSetting" (
    "Id" INTEGER PRIMARY KEY AUTOINCREMENT,
    "SMTPServerAddress" TEXT,
    "SMTPServerPort" INTEGER NOT NULL,
    "CryptMethod" INTEGER NOT NULL,
    "AuthMethod" INTEGER NOT NULL,
    "SMTPLoginId" TEXT,
    "SMTPLoginPassword" TEXT,
    "POPServerAddress" TEXT,
    "POPServerPort" INTEGER NOT NULL,
    "POPLoginId" TEXT,
    "POPLoginPassword" TEXT,
    "SenderMailAddress" TEXT,
    "TestSendAddress" TEXT
);

-- CDView's SQL Server database, written in MariaDB's SQL for the MariaDB server behind the SQL Server
-- stand-in (stubs/SqlServer). Loading it drops and makes the database anew, with a login for CDView.
-- The procedures take their parameters in the order MDBData adds them, and return no result set.
DROP DATABASE IF EXISTS cdview;
CREATE DATABASE cdview CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'cdview'@'localhost' IDENTIFIED BY 'cdview';
GRANT ALL PRIVILEGES ON cdview.* TO 'cdview'@'localhost';
USE cdview;

CREATE TABLE 部门表 (部门ID INT AUTO_INCREMENT PRIMARY KEY, 部门名称 VARCHAR(255));
INSERT INTO 部门表 (部门名称) VALUES ('档案室');

CREATE TABLE 用户表 (
  用户ID INT AUTO_INCREMENT PRIMARY KEY,
  用户登录名 VARCHAR(255) NOT NULL UNIQUE,
  用户姓名 VARCHAR(255),
  用户密码 VARCHAR(255),
  功能权限 VARCHAR(50),
  部门ID INT,
  账户状态 BOOLEAN NOT NULL DEFAULT 1,
  浏览权限 VARCHAR(255)
);

-- 正在使用的帐号
CREATE TABLE 在线用户 (用户登录名 VARCHAR(255) PRIMARY KEY);

CREATE TABLE 项目名称 (ID INT AUTO_INCREMENT PRIMARY KEY, archTypeID INT, projectName VARCHAR(255));

CREATE TABLE 卷内目录 (
  id INT AUTO_INCREMENT PRIMARY KEY,
  档号 VARCHAR(255),
  顺序号 VARCHAR(50),
  文号 VARCHAR(255),
  产权人 VARCHAR(255),
  题名 VARCHAR(255),
  日期 VARCHAR(50),
  页号 VARCHAR(50),
  aid VARCHAR(255),
  projectID INT,
  imageID INT
);

CREATE TABLE 完成情况 (id INT AUTO_INCREMENT PRIMARY KEY, juanID INT);
CREATE TABLE 图像文件 (id INT AUTO_INCREMENT PRIMARY KEY, imageFile LONGBLOB);
CREATE TABLE 浏览日志 (ID INT AUTO_INCREMENT PRIMARY KEY, 用户ID INT, 卷内ID INT, browserTime VARCHAR(50));
CREATE TABLE D51 (id INT AUTO_INCREMENT PRIMARY KEY, 档号 VARCHAR(255), 内容 VARCHAR(255));
CREATE TABLE D52 LIKE D51;
CREATE TABLE D53 LIKE D51;
CREATE TABLE 题名模板 (id INT AUTO_INCREMENT PRIMARY KEY, 模板 VARCHAR(255));

DELIMITER //
-- re 1 when the account is already signed in, else records it and 0
CREATE PROCEDURE proc_find_temptable(IN 用户登录名 VARCHAR(255), OUT re INT)
BEGIN
  IF EXISTS (SELECT 1 FROM 在线用户 t WHERE t.用户登录名 = 用户登录名) THEN
    SET re = 1;
  ELSE
    INSERT INTO 在线用户 (用户登录名) VALUES (用户登录名);
    SET re = 0;
  END IF;
END //

CREATE PROCEDURE proc_del_temptable(IN 用户登录名 VARCHAR(255))
BEGIN
  DELETE FROM 在线用户 WHERE 在线用户.用户登录名 = 用户登录名;
END //

-- re: the new 用户ID, or 0 when the login name is taken
CREATE PROCEDURE proc_insert_用户(IN 用户姓名 VARCHAR(255), IN 用户登录名 VARCHAR(255), IN 用户密码 VARCHAR(255),
  IN 功能权限 VARCHAR(50), IN 部门ID INT, IN 浏览权限 VARCHAR(255), OUT re INT)
BEGIN
  IF EXISTS (SELECT 1 FROM 用户表 u WHERE u.用户登录名 = 用户登录名) THEN
    SET re = 0;
  ELSE
    INSERT INTO 用户表 (用户姓名, 用户登录名, 用户密码, 功能权限, 部门ID, 浏览权限)
      VALUES (用户姓名, 用户登录名, 用户密码, 功能权限, 部门ID, 浏览权限);
    SET re = LAST_INSERT_ID();
  END IF;
END //
DELIMITER ;

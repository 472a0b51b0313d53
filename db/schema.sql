-- MellaNor's database in MariaDB's dialect: the tables and the stored procedures that
-- src/DataAccess.cs calls. Re-runnable: everything is dropped and made anew.

DROP VIEW IF EXISTS user_sponsor;
DROP TABLE IF EXISTS feedback, webservice_list, ideas, tips, routine_tasks, user_homes, users, sponsors, features, dwelling_types, countries_states;

CREATE TABLE sponsors (
  promo_code VARCHAR(50) PRIMARY KEY,
  welcome_image VARCHAR(255), welcome_image_chg_time VARCHAR(30),
  iname_line VARCHAR(255), iadmin_link VARCHAR(255), icompany_name VARCHAR(255), iemail_address VARCHAR(255),
  iphone_number VARCHAR(50), itagline VARCHAR(255), iwebsite VARCHAR(255),
  ilogo_pic VARCHAR(255), ilogo_pic_chg_time VARCHAR(30), spon_change_time VARCHAR(30),
  sponsor_status VARCHAR(20)
);

CREATE TABLE users (
  user_id INT AUTO_INCREMENT PRIMARY KEY,
  user_name VARCHAR(100) NOT NULL UNIQUE,
  password VARCHAR(100) NOT NULL,
  sponsor VARCHAR(50) NULL,
  app_mo_alert_week INT, app_mo_alert_day INT, app_mo_alert_hour INT, app_mo_alert_badge INT, app_mo_alert_popup INT
);

CREATE TABLE feedback (
  feedback_id INT AUTO_INCREMENT PRIMARY KEY,
  feedback_text TEXT,
  created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE webservice_list (
  call_id INT AUTO_INCREMENT PRIMARY KEY,
  webservice_name VARCHAR(100),
  data_requested TEXT,
  data_received MEDIUMTEXT,
  created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE countries_states (
  country_state_code VARCHAR(20) PRIMARY KEY,
  country VARCHAR(10), country_name VARCHAR(100),
  state_province_code VARCHAR(10), state_or_province_name VARCHAR(100)
);

CREATE TABLE dwelling_types (
  dwelling_code INT PRIMARY KEY,
  dwelling_type VARCHAR(100)
);

CREATE TABLE features (
  dwelling_code INT, feature_code VARCHAR(20),
  categoryID INT, HomeCareLibrary_Category VARCHAR(100),
  feature_name VARCHAR(100), feature_url VARCHAR(255), feature_description TEXT,
  PRIMARY KEY (dwelling_code, feature_code)
);

CREATE TABLE user_homes (
  user_id INT, home_number INT, home_name VARCHAR(100), dwelling_code INT,
  featurestring TEXT, ps_knowledge_level VARCHAR(20), ps_country VARCHAR(10), ps_state_province VARCHAR(10),
  ps_priority VARCHAR(50), ps_goal_string VARCHAR(255), web_mo_alert_email VARCHAR(255),
  PRIMARY KEY (user_id, home_number)
);

CREATE TABLE ideas (
  idea_code VARCHAR(20) PRIMARY KEY, display_icon_code VARCHAR(20), idea_title VARCHAR(255), idea_content TEXT,
  idea_timing VARCHAR(50), idea_score VARCHAR(20), idea_priority VARCHAR(20), idea_type VARCHAR(50),
  idea_benefit_content TEXT, idea_energy_savings_score VARCHAR(20), idea_energy_savings_content TEXT, idea_cost_score VARCHAR(20),
  idea_more_info_link VARCHAR(255), idea_knowledge_level VARCHAR(20), TGMS VARCHAR(50), benefits_str VARCHAR(255),
  idea_excluded_features VARCHAR(255)
);

CREATE TABLE tips (
  tip_code VARCHAR(20) PRIMARY KEY, display_icon_code VARCHAR(20), tip_title VARCHAR(255), tip_content TEXT,
  tip_timing VARCHAR(50), tip_priority VARCHAR(20), tip_type VARCHAR(50),
  tip_benefit_content TEXT, tip_energy_savings_score VARCHAR(20), tip_energy_savings_content TEXT, tip_cost_score VARCHAR(20), tip_cost_content TEXT,
  tip_more_info_link VARCHAR(255), tip_knowledge_level VARCHAR(20), tip_score VARCHAR(20), TGMS VARCHAR(50), benefits_str VARCHAR(255),
  tip_excluded_features VARCHAR(255)
);

CREATE TABLE routine_tasks (
  task_code VARCHAR(20) PRIMARY KEY, display_icon_code VARCHAR(20), rc_task_title VARCHAR(255), rc_task_content TEXT,
  rc_rec_timing VARCHAR(50), rc_priority VARCHAR(20), rc_type VARCHAR(50),
  rc_benefit_content TEXT, rc_energy_savings_score VARCHAR(20), rc_energy_savings_content TEXT, rc_cost_score VARCHAR(20), rc_cost_content TEXT,
  rc_more_info_link VARCHAR(255), rc_knowledge_level VARCHAR(20), rc_cycle_timing VARCHAR(50), rc_timing_months VARCHAR(50),
  TGMS VARCHAR(50), benefits_str VARCHAR(255), rc_excluded_features VARCHAR(255)
);

-- A user with the sponsor that the user's promo code names, as the login, setup and reopen answers give them.
CREATE VIEW user_sponsor AS
  SELECT u.user_id, u.user_name, u.password, u.sponsor,
         s.welcome_image, s.welcome_image_chg_time, s.iname_line, s.iadmin_link, s.icompany_name, s.iemail_address,
         s.iphone_number, s.itagline, s.iwebsite, s.ilogo_pic, s.ilogo_pic_chg_time, s.spon_change_time,
         s.sponsor_status AS sponsorStatus
  FROM users u LEFT JOIN sponsors s ON s.promo_code = u.sponsor;

DROP PROCEDURE IF EXISTS sp_User;
DROP PROCEDURE IF EXISTS sp_WebserviceList;
DROP PROCEDURE IF EXISTS sp_Ideas;
DROP PROCEDURE IF EXISTS sp_Tips;
DROP PROCEDURE IF EXISTS sp_Routinetask;
DROP PROCEDURE IF EXISTS sp_App_Initial_Setup;
DROP PROCEDURE IF EXISTS sp_App_Initial_Login;
DROP PROCEDURE IF EXISTS sp_App_Reopen;
DROP PROCEDURE IF EXISTS sp_App_Check_Promocode;
DROP PROCEDURE IF EXISTS sp_Forgot_Password;
DROP PROCEDURE IF EXISTS sp_App_PES_GetCountryStates;
DROP PROCEDURE IF EXISTS sp_App_PES_GetDwellingTypes;
DROP PROCEDURE IF EXISTS sp_App_PES_GetFeaturesByDwellingCode;
DROP PROCEDURE IF EXISTS sp_App_PES_GetFeaturesByUserIdHomeNumber;
DROP PROCEDURE IF EXISTS sp_App_PES_GetKnowledgeLevelByUserIdHomeNumber;
DROP PROCEDURE IF EXISTS sp_App_PES_GetLocationByUserIdHomeNumber;
DROP PROCEDURE IF EXISTS sp_App_PES_GetPriorityLevelByUserIdHomeNumber;
DROP PROCEDURE IF EXISTS sp_App_PES_GetMonthlyAlertSettingsByUserIdHomeNumber;
DROP PROCEDURE IF EXISTS sp_App_PES_GetGoalsByUserIdHomeNumber;
DROP PROCEDURE IF EXISTS sp_App_PES_GetUserHomes;

DELIMITER //

-- op 13: stores a user's feedback.
CREATE PROCEDURE sp_User(IN op INT, OUT Result INT, IN FeedBack TEXT)
BEGIN
  SET Result = 0;
  IF op = 13 THEN
    INSERT INTO feedback (feedback_text) VALUES (FeedBack);
    SET Result = ROW_COUNT();
  END IF;
END //

-- op 1: logs a call of the service, with its request and its response.
CREATE PROCEDURE sp_WebserviceList(IN op INT, IN WebServiceName VARCHAR(100), IN DataRequested TEXT, OUT Result INT, IN DataRecived MEDIUMTEXT)
BEGIN
  SET Result = 0;
  IF op = 1 THEN
    INSERT INTO webservice_list (webservice_name, data_requested, data_received) VALUES (WebServiceName, DataRequested, DataRecived);
    SET Result = ROW_COUNT();
  END IF;
END //

CREATE PROCEDURE sp_Ideas(IN dwell_priority_kl_loc VARCHAR(255), IN feature_string TEXT, IN ps_goal_string VARCHAR(255), IN turn_offs VARCHAR(255),
                          IN startmonth INT, IN startyear INT, IN requestedmonth INT, IN requestedyear INT)
BEGIN
  SELECT idea_code, display_icon_code, idea_title, idea_content, idea_timing, idea_score, idea_priority, idea_type,
         idea_benefit_content, idea_energy_savings_score, idea_energy_savings_content, idea_cost_score,
         idea_more_info_link, idea_knowledge_level, TGMS, benefits_str, idea_excluded_features
  FROM ideas ORDER BY idea_code;
END //

CREATE PROCEDURE sp_Tips(IN dwell_priority_kl_loc VARCHAR(255), IN feature_string TEXT, IN ps_goal_string VARCHAR(255), IN turn_offs VARCHAR(255),
                         IN startmonth INT, IN startyear INT, IN requestedmonth INT, IN requestedyear INT)
BEGIN
  SELECT tip_code, display_icon_code, tip_title, tip_content, tip_timing, tip_priority, tip_type,
         tip_benefit_content, tip_energy_savings_score, tip_energy_savings_content, tip_cost_score, tip_cost_content,
         tip_more_info_link, tip_knowledge_level, tip_score, TGMS, benefits_str, tip_excluded_features
  FROM tips ORDER BY tip_code;
END //

CREATE PROCEDURE sp_Routinetask(IN dwell_priority_kl_loc VARCHAR(255), IN feature_string TEXT, IN ps_goal_string VARCHAR(255), IN turn_offs VARCHAR(255),
                                IN startmonth INT, IN startyear INT, IN requestedmonth INT, IN requestedyear INT, IN user_ID INT, IN home_number INT)
BEGIN
  SELECT task_code, display_icon_code, rc_task_title, rc_task_content, rc_rec_timing, rc_priority, rc_type,
         rc_benefit_content, rc_energy_savings_score, rc_energy_savings_content, rc_cost_score, rc_cost_content,
         rc_more_info_link, rc_knowledge_level, rc_cycle_timing, rc_timing_months, TGMS, benefits_str, rc_excluded_features
  FROM routine_tasks ORDER BY task_code;
END //

-- Registers a new app user unless the name is taken: initialsetup is 'success' or 'exists'.
CREATE PROCEDURE sp_App_Initial_Setup(IN paramUserName VARCHAR(100), IN paramPassword VARCHAR(100), IN paramPromoCode VARCHAR(50),
                                      IN paramAppMoAlertWeek INT, IN paramAppMoAlertDay INT, IN paramAppMoAlertHour INT,
                                      IN paramAppMoAlertBadge INT, IN paramAppMoAlertPopup INT)
BEGIN
  DECLARE newId INT DEFAULT NULL;
  IF NOT EXISTS (SELECT 1 FROM users WHERE user_name = paramUserName) THEN
    INSERT INTO users (user_name, password, sponsor, app_mo_alert_week, app_mo_alert_day, app_mo_alert_hour, app_mo_alert_badge, app_mo_alert_popup)
    VALUES (paramUserName, paramPassword, paramPromoCode, paramAppMoAlertWeek, paramAppMoAlertDay, paramAppMoAlertHour, paramAppMoAlertBadge, paramAppMoAlertPopup);
    SET newId = LAST_INSERT_ID();
  END IF;
  SELECT IF(newId IS NULL, 'exists', 'success') AS initialsetup, v.*
  FROM (SELECT 1) x LEFT JOIN user_sponsor v ON v.user_id = newId;
END //

-- Checks user name and password and stores the sent alert settings: initiallogin is 'success' or 'fail'.
CREATE PROCEDURE sp_App_Initial_Login(IN paramUserName VARCHAR(100), IN paramPassword VARCHAR(100), IN paramPromoCode VARCHAR(50),
                                      IN paramAppMoAlertWeek INT, IN paramAppMoAlertDay INT, IN paramAppMoAlertHour INT,
                                      IN paramAppMoAlertBadge INT, IN paramAppMoAlertPopup INT)
BEGIN
  UPDATE users SET app_mo_alert_week = paramAppMoAlertWeek, app_mo_alert_day = paramAppMoAlertDay, app_mo_alert_hour = paramAppMoAlertHour,
                   app_mo_alert_badge = paramAppMoAlertBadge, app_mo_alert_popup = paramAppMoAlertPopup
  WHERE user_name = paramUserName AND password = paramPassword;
  SELECT IF(v.user_id IS NULL, 'fail', 'success') AS initiallogin, v.*
  FROM (SELECT 1) x LEFT JOIN user_sponsor v ON v.user_name = paramUserName AND v.password = paramPassword;
END //

-- Finds the user by id, name and password (AppLogin 'success' or 'fail'); each action is 'update' where
-- what the app sent differs from what is stored, else 'none'; DbStatus is 'update' when any action is.
CREATE PROCEDURE sp_App_Reopen(IN paramUserId VARCHAR(20), IN paramUserName VARCHAR(100), IN paramPassword VARCHAR(100), IN paramPromoCode VARCHAR(50),
                               IN paramWelcomeImageChgTime VARCHAR(30), IN paramSponsorChangeTime VARCHAR(30), IN paramIlogoPicChgTime VARCHAR(30))
BEGIN
  SELECT r.*, IF('update' IN (r.sponsorDataAction, r.WelcomeImage, r.sponsorImage, r.PromocodeAction), 'update', 'current') AS DbStatus
  FROM (SELECT paramUserId AS user_id, v.user_name, v.password, v.sponsor, v.welcome_image, v.welcome_image_chg_time,
               v.iname_line, v.iadmin_link, v.icompany_name, v.iemail_address, v.iphone_number, v.itagline, v.iwebsite,
               v.ilogo_pic, v.ilogo_pic_chg_time, v.spon_change_time, v.sponsorStatus, v.sponsorStatus AS Status,
               IF(v.user_id IS NULL, 'fail', 'success') AS AppLogin,
               IF(IFNULL(paramSponsorChangeTime, '') = IFNULL(v.spon_change_time, ''), 'none', 'update') AS sponsorDataAction,
               IF(IFNULL(paramWelcomeImageChgTime, '') = IFNULL(v.welcome_image_chg_time, ''), 'none', 'update') AS WelcomeImage,
               IF(IFNULL(paramIlogoPicChgTime, '') = IFNULL(v.ilogo_pic_chg_time, ''), 'none', 'update') AS sponsorImage,
               IF(IFNULL(paramPromoCode, '') = IFNULL(v.sponsor, ''), 'none', 'update') AS PromocodeAction
        FROM (SELECT 1) x LEFT JOIN user_sponsor v
          ON v.user_id = paramUserId AND v.user_name = paramUserName AND v.password = paramPassword) r;
END //

-- PromocodeCheck is 'valid' when the code belongs to a sponsor, else 'invalid'.
CREATE PROCEDURE sp_App_Check_Promocode(IN paramPromoCode VARCHAR(50))
BEGIN
  SELECT paramPromoCode AS promocode,
         IF(EXISTS (SELECT 1 FROM sponsors WHERE promo_code = paramPromoCode), 'valid', 'invalid') AS PromocodeCheck;
END //

-- forgotPassword is 'success' when a user has that name, else 'fail'.
CREATE PROCEDURE sp_Forgot_Password(IN paramUserName VARCHAR(100), IN paramMode VARCHAR(50))
BEGIN
  SELECT u.user_name, IF(u.user_id IS NULL, 'fail', 'success') AS forgotPassword
  FROM (SELECT 1) x LEFT JOIN users u ON u.user_name = paramUserName;
END //

CREATE PROCEDURE sp_App_PES_GetCountryStates()
BEGIN
  SELECT country, state_or_province_name, state_province_code, country_state_code, country_name
  FROM countries_states ORDER BY country, state_or_province_name;
END //

CREATE PROCEDURE sp_App_PES_GetDwellingTypes()
BEGIN
  SELECT dwelling_code, dwelling_type FROM dwelling_types ORDER BY dwelling_code;
END //

CREATE PROCEDURE sp_App_PES_GetFeaturesByDwellingCode(IN dwellingCode INT)
BEGIN
  SELECT f.dwelling_code, d.dwelling_type, f.categoryID, f.HomeCareLibrary_Category, f.feature_code, f.feature_name, f.feature_url, f.feature_description
  FROM features f JOIN dwelling_types d ON d.dwelling_code = f.dwelling_code
  WHERE f.dwelling_code = dwellingCode ORDER BY f.categoryID, f.feature_code;
END //

CREATE PROCEDURE sp_App_PES_GetFeaturesByUserIdHomeNumber(IN userId INT, IN homeNumber INT)
BEGIN
  SELECT h.user_id, h.home_number, h.featurestring, d.dwelling_type
  FROM user_homes h LEFT JOIN dwelling_types d ON d.dwelling_code = h.dwelling_code
  WHERE h.user_id = userId AND h.home_number = homeNumber;
END //

CREATE PROCEDURE sp_App_PES_GetKnowledgeLevelByUserIdHomeNumber(IN userId INT, IN homeNumber INT)
BEGIN
  SELECT user_id, home_number, ps_knowledge_level FROM user_homes WHERE user_id = userId AND home_number = homeNumber;
END //

CREATE PROCEDURE sp_App_PES_GetLocationByUserIdHomeNumber(IN userId INT, IN homeNumber INT)
BEGIN
  SELECT h.user_id, h.home_number, h.ps_country, h.ps_state_province, c.country, c.state_or_province_name, c.country_state_code
  FROM user_homes h LEFT JOIN countries_states c ON c.country = h.ps_country AND c.state_province_code = h.ps_state_province
  WHERE h.user_id = userId AND h.home_number = homeNumber;
END //

CREATE PROCEDURE sp_App_PES_GetPriorityLevelByUserIdHomeNumber(IN userId INT, IN homeNumber INT)
BEGIN
  SELECT user_id, home_number, ps_priority FROM user_homes WHERE user_id = userId AND home_number = homeNumber;
END //

-- The home's email alert with the app's alert settings that the user's login or setup stored.
CREATE PROCEDURE sp_App_PES_GetMonthlyAlertSettingsByUserIdHomeNumber(IN userId INT, IN homeNumber INT)
BEGIN
  SELECT h.user_id, h.home_number, h.web_mo_alert_email,
         u.app_mo_alert_week, u.app_mo_alert_day, u.app_mo_alert_hour, u.app_mo_alert_badge, u.app_mo_alert_popup
  FROM user_homes h LEFT JOIN users u ON u.user_id = h.user_id
  WHERE h.user_id = userId AND h.home_number = homeNumber;
END //

CREATE PROCEDURE sp_App_PES_GetGoalsByUserIdHomeNumber(IN userId INT, IN homeNumber INT)
BEGIN
  SELECT user_id, home_number, ps_goal_string FROM user_homes WHERE user_id = userId AND home_number = homeNumber;
END //

CREATE PROCEDURE sp_App_PES_GetUserHomes(IN userId INT)
BEGIN
  SELECT h.user_id, h.home_number, h.home_name, d.dwelling_type, h.dwelling_code
  FROM user_homes h LEFT JOIN dwelling_types d ON d.dwelling_code = h.dwelling_code
  WHERE h.user_id = userId ORDER BY h.home_number;
END //

DELIMITER ;

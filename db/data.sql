-- The rows the email agent needs to run: its settings, its user and the PM auto email template.
insert into application_settings (domain_id, setting, value) values
    (1, 'AssetPathwayUserName', 'emailagent'),
    (1, 'EmailSMTPServer', '127.0.0.1'),
    (1, 'EmailSMTPServerPort', '2525'),
    (1, 'EmailAuthenticationRequired', 'False'),
    (1, 'EmailOutgoingMailIDs', 'faster@localhost'),
    (1, 'EmailDefaultDomainName', 'localhost'),
    (1, 'EmailIncomingMailIDs', 'faster@localhost');

-- password: EmailAgent#2026, encrypted with App.config's PasswordKey
insert into users (user_name, password, time_zone) values
    ('emailagent', 'DVCR45S9018lgBwKEW6jkLcaH7XLIEo+fMQv50M/SFE=', 'UTC');

insert into auto_email_template (stl_auto_email_template_id, template_name) values (1, 'PM Auto Email');

insert into auto_email_template_body (auto_email_template_id, email_from, subject, body) values
    (1, 'faster@localhost', 'PM due: [AssetNumber] [PM]',
     'Dear [Person],<br/><br/>The PM [PM] of asset [AssetNumber] is due on [DueDate].<br/><br/>[Email Agent]');
